/*
 * Extension that sends an existing file to the recycle bin through the VisualBasic FileSystem API,
 * showing only error dialogs; returns false for null, missing files or any exception.
 */
using System;
using System.IO;

public static class FileHelper
{
    public static bool TryDeleteToRecycleBin(this FileInfo? file)
    {
        if (file is not null && file.Exists)
        {
            try
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file.FullName,
                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                return true;
            }
            catch (Exception) { }
        }
        return false;
    }
}
