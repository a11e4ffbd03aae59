/*
 * Adds Remove to BlockingCollection, which has no way to delete one chosen item: items are taken
 * until the target shows up, and the others are added back.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VALTELOR.Kernel.Extension
{
    public static class BlockCollectionExtension
    {
        public static bool Remove<T>(this BlockingCollection<T> self, T itemToRemove)
        {
            lock (self)
            {
                T item;
                //原理為先remove全部item，除了itemToRemove 之外，讓資料全部吐完再塞回去。
                //若是使用foreach，collection會被鎖住
                List<T> itemsToReAdd = new List<T>();   
                do
                {
                    // Running out of items before meeting the target puts everything back and
                    // returns false.
                    if (!self.TryTake(out item))
                    {
                        foreach (T t in itemsToReAdd)
                            self.Add(t);

                        return false;
                    }

                    // Stops at the first equal item, so later duplicates remain.
                    if (!item.Equals(itemToRemove))
                        itemsToReAdd.Add(item);

                } while (!item.Equals(itemToRemove));

                //讓資料多個執行緒塞回去，不然量大非常慢
                Parallel.ForEach(itemsToReAdd, (T t) =>
                {
                    // Items are re-added in parallel, so their order afterwards is not fixed.
                    self.Add(t);
                });
            }
            return true;
        }
    }
}
