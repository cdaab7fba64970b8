using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// If found same id, it will replace the old data with new
    /// </summary>
    public class DatabaseCollection<T> : Dictionary<string, T> where T : DatabaseSchema
    {
        /// <summary>
        ///  Returns true if it's new record
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SaveRecord(T data)
        {
            // The id is read from data before any lookup, so a null record or a null id throws
            // here and nothing is stored.
            var isNewRecord = !this.ContainsKey(data.Id);
            if (isNewRecord)
                this.Add(data.Id, data);
            else
                this[data.Id] = data;
            // Both paths leave the collection holding this instance under its id, so callers can
            // ignore the result if they only need the store.
            return isNewRecord;
        }

        /// <summary>
        /// Returns true if data found then removes.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool RemoveRecord(T data)
        {
            // Only the id is used, so any record with a matching id removes the stored one even if
            // it is a different instance.
            return this.Remove(data.Id);
        }

        public void SaveList(List<T> list)
        {
            // Later entries win, so a list with two records sharing an id keeps the last one.
            for (var i = 0; i < list.Count; ++i)
            {
                SaveRecord(list[i]);
            }
        }
    }
}
