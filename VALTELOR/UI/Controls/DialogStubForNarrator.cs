/*
 * Content control that reports itself to UI Automation with the Window control type through its
 * own automation peer, so screen readers such as Narrator announce its content as a window.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace VALTELOR.UI.Controls
{
    public class DialogStubForNarrator : ContentControl
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DialogStubForNarratorAutomationPeer(this);
        }
    }

    public class DialogStubForNarratorAutomationPeer : FrameworkElementAutomationPeer
    {
        public DialogStubForNarratorAutomationPeer(DialogStubForNarrator owner)
            : base(owner)
        { }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Window;
        }
    }
}
