namespace VALTELOR.Enums
{
    /// <summary>
    /// No explicit values, so the declaration order sets 0 to 3. Reordering changes the stored
    /// numbers.
    /// </summary>
    public enum UpdateCompletionStatus
    {
        CheckComplete,  //Check update process is completed.
        Restart,        //Driver and Firmware updated is completed. The user needs to restart the computer to proceed the following.
        Finished,       //All updates are finished.
        UnableToUpdate  //Cannot be updated.
    }
}
