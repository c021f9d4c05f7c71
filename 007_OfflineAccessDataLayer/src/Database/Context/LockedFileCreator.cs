/*
 * Runs a creation action only when a file is missing, serialising callers for the same path with a
 * per-path lock.
 */
using System;
using System.IO;

namespace OfflineAccessDataLayer.Database.Context
{
    public class LockedFileCreator
    {

        private static readonly AlleRo.NamedLocker FilePathLocker = new AlleRo.NamedLocker();

        //returns true if was created 
        public static bool CreateFileIfNotExistsLocked(string filePath, Action action) {
            if (File.Exists(filePath))
            {
                return false;
            }

            lock (FilePathLocker.GetLock(filePath))
            {

                // Rechecked because another caller may have created the file meanwhile; the action
                // must create it, or later callers run it again.
                if (File.Exists(filePath))
                {
                    return false;
                }

                action.Invoke();
                return true;
                 

            }
        }




    }
}
