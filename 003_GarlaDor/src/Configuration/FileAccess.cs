/*
 * Performs file-system work (deleting, writing text, bytes or lines, reading whole files or
 * selected lines, copying, finding the newest file in a folder, and copying or moving folder
 * contents) and reports failures as values rather than exceptions. The ResultBase-returning
 * methods catch exceptions and return an ErrorCatalog result built from the exception message plus
 * a "CONTEXT:" string from ErrorContext; otherwise they return a SuccessResult. Write and archive
 * paths first pass through ReplaceDate to fill in a "--date--" token, then through EnsureFolder to
 * create missing folder levels, and the write or copy runs only if that step returned a valid
 * result. Readers append into StringTable, StringBuilder or BinaryBuilder objects the caller
 * passes in, and the class keeps no state between calls.
 */
using System;
using System.IO;
using System.Text;
using GarlaDor.Common;

namespace GarlaDor.Configuration
{
    public class FileAccess
    {
        public FileAccess()
        {
        }

        /// <summary>
        /// A missing file is not an error: the existence check skips the delete and success is
        /// returned. Only a failure inside File.Delete, such as denied access, becomes an error
        /// result.
        /// </summary>
        public ResultBase DeleteFile(string aFilename)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                if (File.Exists(aFilename))
                {
                    File.Delete(aFilename);
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.DeleteFile",
                    e.Message + ";" + this.ErrorContext("Filename=--s1--", aFilename, "")
                );
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces the whole file with the builder's text. The date token is filled in first, so
        /// the folder step and the opened file use the same resolved name. The directory part plus
        /// a trailing separator goes to EnsureFolder; if that returns an invalid result, it is
        /// returned as is and nothing is written. FileMode.Create truncates an existing file.
        /// </summary>
        public ResultBase WriteText(string aFilename, StringBuilder objStringBuilder)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                aFilename = this.ReplaceDate(aFilename);
                returnValue = this.EnsureFolder(Path.GetDirectoryName(aFilename) + RelativePathResolver.ch_FileSystemFolderSeparator);

                if (returnValue.IsValid())
                {
                    using FileStream aFileStream = new FileStream(
                        aFilename,                      //filename
                        FileMode.Create,                //create or overwrite
                        System.IO.FileAccess.Write,     //requested access
                        FileShare.ReadWrite             //allow others to read and write
                    );

                    // The line readers below also use Encoding.Default, so text written here reads
                    // back with the same character mapping.
                    StreamWriter aStreamWriter = new StreamWriter(aFileStream, System.Text.Encoding.Default);

                    aStreamWriter.Write(objStringBuilder.ToString());
                    aStreamWriter.Flush();

                    aStreamWriter.Close();
                    aFileStream.Close();
                }
            }
            catch (Exception e)
            {
                // All three write methods report this same error code, so only the filename in the
                // context tells them apart.
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.Write2File",
                    e.Message + ";" + this.ErrorContext("Filename=--s1--", aFilename, "")
                );
            }

            return returnValue;
        }

        /// <summary>
        /// Uses the same folder and overwrite steps as WriteText, but writes only the array's raw
        /// bytes, with no encoding or length prefix. A null array throws after the file has already
        /// been created empty, and it comes back as an error result.
        /// </summary>
        public ResultBase WriteBytes(string aFilename, byte[] content)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                //Create new file to be written

                aFilename = this.ReplaceDate(aFilename);
                returnValue = this.EnsureFolder(Path.GetDirectoryName(aFilename) + RelativePathResolver.ch_FileSystemFolderSeparator);

                if (returnValue.IsValid())
                {
                    using FileStream aFileStream = new FileStream(
                        aFilename,                      //filename
                        FileMode.Create,                //create or overwrite
                        System.IO.FileAccess.Write,     //requested access
                        FileShare.ReadWrite             //allow others to read and write
                    );

                    BinaryWriter aBinaryWriter = new BinaryWriter(aFileStream);
                    aBinaryWriter.Write(content);
                    aBinaryWriter.Flush();

                    aBinaryWriter.Close();
                    aFileStream.Close();
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.Write2File",
                    e.Message + ";" + this.ErrorContext("Filename=--s1--", aFilename, "")
                );
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the table's values in index order from 0 to Count()-1, one per line, and ignores
        /// the keys. An empty table still leaves an empty file.
        /// </summary>
        public ResultBase WriteLines(string aFilename, StringTable objDicInStream)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                aFilename = this.ReplaceDate(aFilename);
                returnValue = this.EnsureFolder(Path.GetDirectoryName(aFilename) + RelativePathResolver.ch_FileSystemFolderSeparator);

                if (returnValue.IsValid())
                {
                    using FileStream aFileStream = new FileStream(
                        aFilename,                      //filename
                        FileMode.Create,                //create or overwrite
                        System.IO.FileAccess.Write,     //requested access
                        FileShare.ReadWrite             //allow others to read and write
                    );

                    StreamWriter aStreamWriter = new StreamWriter(aFileStream, System.Text.Encoding.Default);

                    for (int i = 0; i < objDicInStream.Count(); i++)
                    {
                        string sLine = objDicInStream.Get(i);
                        aStreamWriter.WriteLine(sLine);
                        // Flushing after each line pushes it to the file at once, so a failure
                        // part way through leaves the earlier lines written.
                        aStreamWriter.Flush();
                    }

                    aStreamWriter.Close();
                    aFileStream.Close();
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.Write2File",
                    e.Message + ";" + this.ErrorContext("Filename=--s1--", aFilename, "")
                );
            }

            return returnValue;
        }

        public ResultBase ReadLinesFromOffset(string aFilename, StringTable objDicInStream, int aStartIndex)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                using FileStream aFileStream = new FileStream(
                    aFilename,                      //filename
                    FileMode.Open,                  //file must exist
                    System.IO.FileAccess.Read,      //requested access
                    FileShare.ReadWrite             //allow others to read and write
                );

                StreamReader aStreamReader = new StreamReader(aFileStream, System.Text.Encoding.Default);

                string sLine = "";
                int i = 0;

                while ((sLine = aStreamReader.ReadLine()) != null)
                {
                    if (i > aStartIndex)
                    {
                        objDicInStream.Add(i.ToString(), sLine.Trim());
                    }

                    i++;
                }

                aStreamReader.Close();
                aFileStream.Close();
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.ParseFile",
                    e.Message + ";" + this.ErrorContext("Filename=--s1-- Offset Index=--s2--", aFilename, aStartIndex.ToString())
                );
            }

            return returnValue;
        }

        public ResultBase ReadLinesAfterPattern(string aFilename, StringTable objDicInStream, string aStartPattern)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                using FileStream aFileStream = new FileStream(
                    aFilename,                      //filename
                    FileMode.Open,                  //file must exist
                    System.IO.FileAccess.Read,      //requested access
                    FileShare.ReadWrite             //allow others to read and write
                );

                StreamReader aStreamReader = new StreamReader(aFileStream, System.Text.Encoding.Default);

                string sLine = "";
                int i = 0;
                bool resultPatternFound = false;

                while ((sLine = aStreamReader.ReadLine()) != null)
                {
                    if (resultPatternFound == true)
                    {
                        objDicInStream.Add(i.ToString(), sLine.Trim());
                    }

                    // A null aStartPattern throws here on the first line read and becomes an error
                    // result.
                    if (sLine.Trim() == aStartPattern.Trim())
                    {
                        resultPatternFound = true;
                    }

                    i++;
                }

                aStreamReader.Close();
                aFileStream.Close();
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.ParseFile",
                    e.Message + ";" + this.ErrorContext("Filename=--s1-- Offset Pattern=--s2--", aFilename, aStartPattern)
                );
            }

            return returnValue;
        }

        /// <summary>
        /// Appends every line, trimmed, with keys "0", "1" and so on in file order. Empty lines are
        /// kept as empty strings.
        /// </summary>
        public ResultBase ReadLines(string aFilename, StringTable objDicInStream)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                using FileStream aFileStream = new FileStream(
                    aFilename,                      //filename
                    FileMode.Open,                  //file must exist
                    System.IO.FileAccess.Read,      //requested access
                    FileShare.ReadWrite             //allow others to read and write
                );

                StreamReader aStreamReader = new StreamReader(aFileStream, System.Text.Encoding.Default);

                string sLine = "";
                int i = 0;

                while ((sLine = aStreamReader.ReadLine()) != null)
                {
                    objDicInStream.Add(i.ToString(), sLine.Trim());
                    i++;
                }

                aStreamReader.Close();
                aFileStream.Close();
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.ParseFile",
                    e.Message + ";" + this.ErrorContext("Filename=--s1--", aFilename, "")
                );
            }

            return returnValue;
        }

        /// <summary>
        /// Overwrites the destination unconditionally, unlike ArchiveFiles and MoveFiles, which
        /// copy only when the source is newer. The destination folder is not created here, so a
        /// missing folder makes File.Copy fail and returns an error.
        /// </summary>
        public ResultBase CopyFile(string aSource, string aDestination)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                //overwrite file if it exists
                File.Copy(aSource, aDestination, true);

            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwFileaccess.Copy", e.Message + ";" + this.ErrorContext("Filesource=--s1-- Filedestination=--s2--", aSource, aDestination));
            }

            return returnValue;
        }

        public bool FileExists(string aFilename)
        {
            return File.Exists(aFilename);
        }

        /// <summary>
        /// Reads the whole file in one ReadBytes call sized by the stream length and appends the
        /// bytes to objContent. aEncoding is a code page number for Encoding.GetEncoding; an
        /// unsupported number throws before anything is read and is returned as an error.
        /// </summary>
        public ResultBase ReadBinaryFile(string aFilename, BinaryBuilder objContent, int aEncoding)
        {

            ResultBase returnValue = new SuccessResult();

            try
            {
                using FileStream aFileStream = new FileStream(
                    aFilename,                      //filename
                    FileMode.Open,                  //file must exist
                    System.IO.FileAccess.Read,      //requested access
                    FileShare.ReadWrite             //allow others to read and write
                );

                BinaryReader aStreamReader = new BinaryReader(aFileStream, System.Text.Encoding.GetEncoding(aEncoding));

                objContent.Append(aStreamReader.ReadBytes((int)(aStreamReader.BaseStream.Length)));

                aStreamReader.Close();
                aFileStream.Close();
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwFileaccess.ReadBinFile", e.Message + ";" + this.ErrorContext("Filename=--s1-- ", aFilename, ""));
            }

            return returnValue;
        }

        /// <summary>
        /// Decodes the whole file with the code page in aEncoding and appends the text to
        /// objContent without clearing it. This StreamReader constructor still lets a byte order
        /// mark at the start of the file override the given encoding.
        /// </summary>
        public ResultBase ReadTextFile(string aFilename, StringBuilder objContent, int aEncoding)
        {

            ResultBase returnValue = new SuccessResult();

            try
            {
                using FileStream aFileStream = new FileStream(
                    aFilename,                      //filename
                    FileMode.Open,                  //file must exist
                    System.IO.FileAccess.Read,      //requested access
                    FileShare.ReadWrite             //allow others to read and write
                );

                StreamReader aStreamReader = new StreamReader(aFileStream, System.Text.Encoding.GetEncoding(aEncoding));

                objContent.Append(aStreamReader.ReadToEnd());

                aStreamReader.Close();
                aFileStream.Close();
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwFileaccess.ReadFile", e.Message + ";" + this.ErrorContext("Filename=--s1-- ", aFilename, ""));
            }

            return returnValue;
        }

        /// <summary>
        /// Appends the full path of the file in aFolder's top level with the latest last-write
        /// time. A non-empty pattern is wrapped as "*pattern*", so "log" matches any name
        /// containing log; null or empty means all files. Only a strictly later time replaces the
        /// current pick, so on a tie the first file enumerated wins. If no file qualifies, an empty
        /// string is appended and success is still returned.
        /// </summary>
        public ResultBase GetLatestFileInFolder(string aFolder, string aFilenamePattern, StringBuilder objFilename)
        {
            ResultBase returnValue = new SuccessResult();


            try
            {
                // Starting floor for the comparison; a file whose last-write time is not after it
                // is never picked.
                DateTime aMaxDateTime = new DateTime(1901, 1, 1);
                string[] aFiles = null;
                string aFilename = "";

                if (aFilenamePattern == null)
                {
                    aFilenamePattern = "";
                }

                if (aFilenamePattern != "")
                {
                    aFiles = Directory.GetFiles(aFolder, "*" + aFilenamePattern + "*");
                }
                else
                {
                    aFiles = Directory.GetFiles(aFolder);
                }

                for (int i = 0; i < aFiles.GetLength(0); i++)
                {
                    DateTime aTmp2 = File.GetLastWriteTime(aFiles[i]);

                    if (aMaxDateTime.Ticks < aTmp2.Ticks)
                    {
                        aMaxDateTime = aTmp2;
                        aFilename = aFiles[i];
                    }
                }

                objFilename.Append(aFilename);

            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwFileaccess.GetLatestFileInFolder",
                    e.Message + ";" + this.ErrorContext("Foldername=--s1-- Filenamepattern=--s2--", aFolder, aFilenamePattern));
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces each "--date--" token with the current local day and month as two digits and
        /// the year, joined by hyphens, so day 5 of month 3 gives "05-03-" followed by the year.
        /// </summary>
        private string ReplaceDate(string aPath)
        {
            return aPath.Replace("--date--", DateTime.Now.Day.ToString("00") + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Year);
        }

        /// <summary>
        /// Creates a folder path level by level. If the last dot has at most four characters after
        /// it, the path is taken to end in a file name and its last separator-delimited segment is
        /// dropped; with "/" as the separator, "data/out/report.csv" becomes "data/out/". The date
        /// token is then filled in. If the folder already exists, nothing more happens; otherwise
        /// each missing level is created, starting from the first segment.
        /// </summary>
        private ResultBase EnsureFolder(string aFolder)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                int aPos = aFolder.LastIndexOf(".");
                // The check also applies to paths with no trailing separator, so a target such as
                // "out/v1.2" loses its last segment and only "out" is created.
                if ((aPos > 0) && ((aFolder.Length - (aPos + 1)) <= 4))
                {
                    //Folder contains a dot, which indicates a filename, without closing slash at the end
                    string[] aTmp = aFolder.Split(RelativePathResolver.ch_FileSystemFolderSeparator);
                    string aTmp2 = "";
                    for (int i = 0; i < aTmp.Length - 1; i++)
                    {
                        aTmp2 = aTmp2 + aTmp[i] + RelativePathResolver.ch_FileSystemFolderSeparator;
                    }

                    aTmp2.TrimEnd(RelativePathResolver.ch_FileSystemFolderSeparator);

                    aFolder = aTmp2;
                }

                aFolder = this.ReplaceDate(aFolder);
                string[] aFolderParts = aFolder.Split(RelativePathResolver.ch_FileSystemFolderSeparator);
                if (Directory.Exists(aFolder) == false)
                {
                    //Folder missing, check parent folders
                    string aCheckFolder = aFolderParts[0];

                    // A path that begins with the separator splits into an empty first part, so
                    // the walk starts from AppGlobals.FOLDER_SEPARATOR instead.
                    if (aCheckFolder == "")
                    {
                        aCheckFolder = AppGlobals.FOLDER_SEPARATOR.ToString();
                    }

                    // If the first level does not exist, for example an unknown drive, nothing is
                    // created and success is still returned; the caller's later open or copy then
                    // fails and reports the error.
                    if (Directory.Exists(aCheckFolder) == true)
                    {
                        for (int i = 1; i < aFolderParts.Length; i++)
                        {
                            // Trimming before appending keeps exactly one separator between
                            // levels, even after a first part that is itself a separator: "/" then
                            // "var" gives "/var".
                            aCheckFolder = aCheckFolder.TrimEnd(RelativePathResolver.ch_FileSystemFolderSeparator) + RelativePathResolver.ch_FileSystemFolderSeparator + aFolderParts[i];
                            if (Directory.Exists(aCheckFolder) == false)
                            {
                                Directory.CreateDirectory(aCheckFolder);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError(
                    "CDaLwFileaccess.Check4Folder",
                    e.Message + ";" + this.ErrorContext("Folder=--s1--", aFolder, "")
                );
            }

            return returnValue;
        }

        /// <summary>
        /// Treats null or empty as nothing to do and returns success. Any other path goes to
        /// EnsureFolder unchanged, so a trailing file name or a "--date--" token is handled there.
        /// </summary>
        public ResultBase CheckFolder(string aFolder)
        {
            ResultBase returnValue = new SuccessResult();

            if (aFolder != null && aFolder != "")
            {
                returnValue = this.EnsureFolder(aFolder);
            }

            return returnValue;
        }

        /// <summary>
        /// Copies the top-level files of aFolderSource that match the wildcard aFilenamePattern
        /// (all files when it is empty) into the date-resolved target, creating the target first. A
        /// file is copied only when IsSourceNewer allows it, overwriting the older copy. A null
        /// pattern throws on Length and returns an error, and a failure part way through leaves the
        /// files already copied in place.
        /// </summary>
        public ResultBase ArchiveFiles(string aFolderSource, string aFolderTarget, string aFilenamePattern)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                aFolderTarget = this.ReplaceDate(aFolderTarget);
                returnValue = this.EnsureFolder(aFolderTarget);

                if (returnValue.IsValid())
                {
                    FileInfo[] arrInfo = null;
                    DirectoryInfo aDirInfo = new DirectoryInfo(aFolderSource);
                    DirectoryInfo aDirInfoTarget = new DirectoryInfo(aFolderTarget);

                    if (aFilenamePattern.Length <= 0)
                    {
                        arrInfo = aDirInfo.GetFiles();
                    }
                    else
                    {
                        arrInfo = aDirInfo.GetFiles(aFilenamePattern);
                    }

                    for (int x = 0; x < arrInfo.Length; x++)
                    {
                        string aFilename = arrInfo[x].Name;
                        string aFilenameWithPath = arrInfo[x].FullName;
                        string aDestination = aDirInfoTarget.FullName + AppGlobals.FOLDER_SEPARATOR + aFilename;

                        if (this.IsSourceNewer(aFilenameWithPath, aDestination))
                        {
                            File.Copy(aFilenameWithPath, aDestination, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwFileaccess.Archive",
                    e.Message + ";" + this.ErrorContext("Folder source=--s1-- Folder target=--s2--", aFolderSource, aFolderTarget));
            }

            return returnValue;
        }
        
        /// <summary>
        /// Uses the same selection and copy rule as ArchiveFiles. When moveSource is true, each
        /// source file is then deleted whether or not it was copied, so a source that is not newer
        /// than an existing destination is removed and the destination keeps its own content. With
        /// moveSource false, it behaves like ArchiveFiles.
        /// </summary>
        public ResultBase MoveFiles(string aFolderSource, string aFolderTarget, string aFilenamePattern, bool moveSource)
        {
            ResultBase returnValue = new SuccessResult();
            
            try
            {
                aFolderTarget = this.ReplaceDate(aFolderTarget);
                returnValue = this.EnsureFolder(aFolderTarget);

                if (returnValue.IsValid())
                {
                    FileInfo[] arrInfo = null;
                    DirectoryInfo aDirInfo = new DirectoryInfo(aFolderSource);
                    DirectoryInfo aDirInfoTarget = new DirectoryInfo(aFolderTarget);

                    if (aFilenamePattern.Length <= 0)
                    {
                        arrInfo = aDirInfo.GetFiles();
                    }
                    else
                    {
                        arrInfo = aDirInfo.GetFiles(aFilenamePattern);
                    }

                    for (int x = 0; x < arrInfo.Length; x++)
                    {
                        string aFilename = arrInfo[x].Name;
                        string aFilenameWithPath = arrInfo[x].FullName;
                        string aDestination = aDirInfoTarget.FullName + AppGlobals.FOLDER_SEPARATOR + aFilename;

                        if (this.IsSourceNewer(aFilenameWithPath, aDestination))
                        {
                            File.Copy(aFilenameWithPath, aDestination, true);
                        }

                        if (moveSource == true)
                        {
                            File.Delete(aFilenameWithPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("CDaLwFileaccess.Archive",
                    e.Message + ";" + this.ErrorContext("Folder source=--s1-- Folder target=--s2--", aFolderSource, aFolderTarget));
            }

            return returnValue;
        }

        /// <summary>
        /// Allows a copy when the destination is missing or its last-write ticks are strictly lower
        /// than the source's; equal times return false, so an unchanged file is not copied again.
        /// </summary>
        private bool IsSourceNewer(string aFilenameSource, string aFilenameDest)
        {
            bool returnValue = false;

            if (File.Exists(aFilenameDest) == true)
            {
                long aTimestampSource = File.GetLastWriteTime(aFilenameSource).Ticks;
                long aTimestampTarget = File.GetLastWriteTime(aFilenameDest).Ticks;

                if (aTimestampTarget < aTimestampSource)
                {
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Fills "--s1--" and "--s2--" in aFormat, then adds the "CONTEXT: " prefix and a trailing
        /// space; for example, ("Filename=--s1--", "a.txt", "") gives "CONTEXT: Filename=a.txt ".
        /// If a replacement throws, the exception is swallowed and the text is just the prefix and
        /// the space, so building the message cannot itself fail.
        /// </summary>
        private string ErrorContext(string aFormat, string s1, string s2)
        {
            string returnValue = "CONTEXT: ";
            try
            {
                aFormat = aFormat.Replace("--s1--", s1);
                aFormat = aFormat.Replace("--s2--", s2);
                returnValue += aFormat;
            }
            catch (Exception)
            {

            }

            returnValue += " ";
            return returnValue;
        }

    }

}
