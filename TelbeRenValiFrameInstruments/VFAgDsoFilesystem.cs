/*
 * Prepares a directory on the file system reached through VFAgDso, emptying it of files if it
 * already exists and creating it otherwise. InitDirectory lists the parent directory, compares the
 * full paths built from the parsed listing rows with dirName, and then calls ClearDirectory or
 * CreateDirectory. Listing rows are parsed by skipping fixed header and footer lines and taking
 * the text after the last date-like token as the entry name. Create and delete failures are logged
 * and returned as false, while exceptions from listing propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.ValiFrame.Instruments
{
    public class VFAgDsoFilesystem
    {
        #region Private data members

        private const int FirstElementOffset = 7;
        private const int LastElementOffset = 3;
        /// <summary>
        /// A listing row containing this text anywhere is treated as a directory, and every other
        /// row counts as a file.
        /// </summary>
        private const string DirectoryTag = "<DIR>";
        
        private VFAgDso m_Dso;

        #endregion


        #region Constructors

        public VFAgDsoFilesystem(VFAgDso dso)
        {
            m_Dso = dso;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Returns true if the create, or every file delete, succeeded. For example, C:\a\b lists
        /// C:\a and looks for the path C:\a\b.
        /// </summary>
        public bool InitDirectory(string dirName)
        {
            bool success = true;

            // If the subdirectory already exists, clear it, otherwise create it.
            string parentDirectory = dirName.Substring(0, dirName.LastIndexOf('\\'));
            // dirName must contain a backslash, or Substring receives -1 and throws. The match
            // below is exact and case-sensitive, so a trailing backslash or different case leads
            // to CreateDirectory.
            string[] subDirectories = GetSubDirectories(parentDirectory);
            bool dirExists = false;
            foreach(string subDir in subDirectories)
            {
                if(subDir == dirName)
                {
                    dirExists = true;
                    break;
                }
            }

            if(dirExists)
            {
                success = ClearDirectory(dirName);
            }
            else
            {
                success = CreateDirectory(dirName);
            }

            return success;
        }

        #endregion


        #region Auxiliary methods

        private string[] GetSubDirectories(string dirName)
        {
            List<string> subDirectories = new List<string>();
            string[] dirDescription = m_Dso.ListDirectory(dirName).Split('\n');
            // With a 12-line listing, indices 7 and 8 are read. A listing with fewer than 11 lines
            // yields no entries.
            for(int i = FirstElementOffset; i < dirDescription.Length - LastElementOffset; i++)
            {
                string elementName = GetElementNameFromDescription(dirDescription[i]);
                string subDirPath = dirName + "\\" + elementName;
                if(dirDescription[i].Contains(DirectoryTag))
                {
                    subDirectories.Add(subDirPath);
                }
            }

            return subDirectories.ToArray();
        }

        private string[] GetFiles(string dirName, string filePattern = "")
        {
            List<string> files = new List<string>();
            string[] dirDescription = m_Dso.ListDirectory(dirName).Split('\n');
            for (int i = FirstElementOffset; i < dirDescription.Length - LastElementOffset; i++)
            {
                string elementName = GetElementNameFromDescription(dirDescription[i]);
                string filePath = Path.Combine(dirName, elementName);
                if (!dirDescription[i].Contains(DirectoryTag))
                {
                    // An empty pattern keeps every file; otherwise the pattern is a plain name
                    // prefix, not a wildcard.
                    if(filePattern == "" || elementName.StartsWith(filePattern))
                    {
                        files.Add(filePath);
                    }
                }
            }

            return files.ToArray();
        }

        private string GetElementNameFromDescription(string elementRow)
        {
            string[] rowElements = elementRow.Split(' ');
            int dateIndex = 0;

            // The name is everything after the last token that DateTime.TryParse accepts. For
            // example, in "x 12:30:00 my file.bin" the time parses at index 1, giving "my
            // file.bin". If no token parses, the whole row is returned.
            for(int i = 0; i < rowElements.Length; i++)
            {
                DateTime returnDate;
                if(DateTime.TryParse(rowElements[i], out returnDate))
                {
                    dateIndex = i+1;
                }
            }

            string[] rowName = new string[rowElements.Length - dateIndex];
            for(int i = 0; i < rowName.Length; i++)
            {
                rowName[i] = rowElements[i+dateIndex];
            }

            return String.Join(" ", rowName);
        }

        /// <summary>
        /// Only files are deleted, in this directory and recursively below it, and subdirectories
        /// stay in place. Each delete is attempted even after an earlier failure.
        /// </summary>
        private bool ClearDirectory(string dirName)
        {
            bool success = true;
            foreach(string fileName in GetFiles(dirName))
            {
                success &= DeleteFile(fileName);
            }
            foreach (string subDirName in GetSubDirectories(dirName))
            {
                success &= ClearDirectory(subDirName);
            }
            return success;
        }

        private bool CreateDirectory(string dirName)
        {
            bool success = true;
            // Any exception from the device call is caught, logged and turned into false.
            try
            {
                m_Dso.CreateDirectory(dirName);
            }
            catch
            {
                success = false;
                VFLogger.Instance.Internal(String.Format("Could not create directory <{0}>", dirName));
            }

            return success;
        }

        private bool DeleteFile(string fileName)
        {
            bool success = true;
            try
            {
                m_Dso.DeleteFile(fileName);
            }
            catch
            {
                success = false;
                VFLogger.Instance.Internal(String.Format("Could not delete file <{0}>", fileName));
            }

            return success;
        }

        #endregion
    }
}
