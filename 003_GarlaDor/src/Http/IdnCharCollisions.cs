/*
 * Holds character-collision entries keyed by node name. They are filled by parsing XML through the
 * CharCollision schema, which receives this instance as its loader, and LoadFile(string,
 * StringTable) turns each parsed node into a CharCollision. After parsing, every entry is
 * initialised against the whole dictionary. FillAccessList then copies the entries that have
 * collisions into a lookup list keyed by code point. UpdateCharCollision and DeleteCharCollisions
 * read a fresh copy from the path remembered by LoadFile(string), change that copy and rewrite the
 * whole file, and they leave this instance's dictionary as it was.
 */
using System;
using System.Text;
using GarlaDor.Common;
using GarlaDor.Configuration;

namespace GarlaDor.Http
{
    /// <summary>
    ///     Zusammenfassung für CIdnCharCollisions.
    /// </summary>
    public class IdnCharCollisions : IXmlDataSetLoader
    {
        /// <summary>
        /// Maps node name to CharCollision; the code below reads it both by key and by position
        /// (Get(i), IndexOfKey).
        /// </summary>
        private ObjectDictionary collisions = null;

        /// <summary>
        ///     The full path name to the Collision Detection Data File
        /// </summary>
        private string dataFilePath = "";

        public IdnCharCollisions()
        {
            // Created empty here so that loader callbacks and Count() calls never meet null.
            collisions = new ObjectDictionary();
        }

        /// <summary>
        /// Parses an XML string instead of a file; unlike LoadFile(string) it does not set
        /// dataFilePath, so the update and delete methods still need a file load beforehand.
        /// </summary>
        public ResultBase LoadXml(string xml)
        {
            ResultBase rslt = new SuccessResult();
            ErrorList errs = new ErrorList();

            ResultBase hr = ParseXmlString(xml,
                CharCollision.GetSchema());
            if (hr.IsValid())
            {
                // Init runs only after the whole document is parsed, because each entry receives
                // the complete dictionary; a failing entry is recorded and the loop goes on, so
                // one bad entry does not hide the others.
                for (int i = 0; i < collisions.Count(); i++)
                {
                    CharCollision cc = (CharCollision) collisions.Get(i);
                    hr = cc.Init(collisions);
                    if (!hr.IsValid())
                    {
                        errs.Add(hr.Error());
                    }
                }
            }
            else
            {
                errs.Add(hr.Error());
            }

            // With no errors the SuccessResult is returned; otherwise all collected errors come
            // back together as one ErrorList.
            if (errs.Count() > 0)
            {
                rslt = new ErrorList(errs);
            }

            return rslt;
        }

        public ResultBase LoadFile(string filePath)
        {
            ResultBase rslt = new SuccessResult();
            ErrorList errs = new ErrorList();

            // Stored before parsing, so even a failed load sets the path that UpdateCharCollision,
            // DeleteCharCollisions and WriteToFile use later.
            dataFilePath = filePath;

            ResultBase hr = ParseXml(filePath,
                CharCollision.GetSchema());
            if (hr.IsValid())
            {
                for (int i = 0; i < collisions.Count(); i++)
                {
                    CharCollision cc = (CharCollision) collisions.Get(i);
                    hr = cc.Init(collisions);
                    if (!hr.IsValid())
                    {
                        errs.Add(hr.Error());
                    }
                }
            }
            else
            {
                errs.Add(hr.Error());
            }

            if (errs.Count() > 0)
            {
                rslt = new ErrorList(errs);
            }

            return rslt;
        }

        /// <summary>
        /// Adds to the given list, keyed by GetUnicode(), only entries whose HasCollisions() is
        /// true; a null list or an empty dictionary changes nothing.
        /// </summary>
        public void FillAccessList(UnicodeCollisionList objAccessList)
        {
            if (objAccessList != null)
            {
                if ((collisions != null) && (collisions.Count() > 0))
                {
                    for (int i = 0; i < collisions.Count(); i++)
                    {
                        CharCollision cdd = (CharCollision) collisions.Get(i);
                        if (cdd.HasCollisions())
                        {
                            objAccessList.Add(cdd.GetUnicode(),
                                cdd);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Hands the parsing to the schema object and passes this instance as the loader that
        /// receives the parsed nodes.
        /// </summary>
        public ResultBase ParseXmlString(string xml,
            IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXmlString(xml, this);
        }


        /// <summary>
        /// File variant of the same delegation, used by LoadFile(string).
        /// </summary>
        public ResultBase ParseXml(string filePath,
            IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXml(filePath, this);
        }

        /// <summary>
        /// Loader callback: builds one CharCollision from a node name and its attribute table and
        /// stores it under that name.
        /// </summary>
        public void LoadFile(string nodeName,
            StringTable oStrColl)
        {
            CharCollision idnCCD = new CharCollision(nodeName,
                oStrColl);
            collisions.Add(nodeName,
                idnCCD);
        }

        /// <summary>
        ///     Updates the idn collision char configuration and writes
        ///     the result back into the collision data file.
        /// </summary>
        /// <param name="originUnicode">a int value, e.g.: 243</param>
        /// <param name="originDescription">a string value, e.g.: ~rtl~</param>
        /// <param name="objIdnCCdChars">the loaded collision configuration,  e.g.:
        /// <![CDATA[<]]>idnccd origin="~rtl~" id="243"<![CDATA[>]]> 
        ///	<![CDATA[<]]>idncc char="i" desc="irgendeine" /<![CDATA[>]]>
        ///	<![CDATA[<]]>idncc char="j" desc="irgendeine" /<![CDATA[>]]>
        ///	<![CDATA[<]]>idncc char="k" desc="irgendeine" /<![CDATA[>]]>
        /// <![CDATA[<]]>/idnccd<![CDATA[>]]></param>
        /// <returns>the result of the operation</returns>
        public ResultBase UpdateCharCollision(int originUnicode,
            string originDescription,
            StringTable objIdnCCdChars)
        {
            ResultBase _hr = new SuccessResult();

            try
            {
                // Works on a fresh instance loaded from disk, so the write starts from the file's
                // current content and this instance's dictionary stays unchanged.
                IdnCharCollisions idnCCDs = new IdnCharCollisions();

                _hr = idnCCDs.LoadFile(dataFilePath);
                if (_hr.IsValid())
                {
                    ObjectDictionary CCDetections = idnCCDs.GetCollisions();
                    CharCollision origin = null;

                    // The origin is found by description first, then by code point; if neither
                    // matches, a new entry named by its description is added to the copy.
                    int iOrgIdx = FindCollision(CCDetections,
                        originUnicode,
                        originDescription);
                    if (iOrgIdx >= 0)
                    {
                        origin = (CharCollision) CCDetections.Get(iOrgIdx);
                    }
                    else
                    {
                        origin = new CharCollision(originDescription,
                            originDescription,
                            originUnicode);
                        CCDetections.Add(originDescription,
                            origin);
                    }

                    // Each table key is a hex code point and each value a description; e.g. key
                    // "f3" parses to 243. A key that is not hex makes int.Parse throw, which lands
                    // in the catch below, so nothing is written.
                    int iLimit = objIdnCCdChars.Count();
                    for (int i = 0; i < iLimit; i++)
                    {
                        string cd = objIdnCCdChars.Get(i);
                        string sID = objIdnCCdChars.GetKeyAt(i);

                        CharCollision ccd = null;

                        iOrgIdx = FindCollision(CCDetections,
                            int.Parse(sID,
                                System.Globalization.NumberStyles.HexNumber),
                            cd);
                        if (iOrgIdx >= 0)
                        {
                            ccd = (CharCollision) CCDetections.Get(iOrgIdx);
                        }
                        else
                        {
                            ccd = new CharCollision(cd,
                                cd,
                                int.Parse(sID,
                                    System.Globalization.NumberStyles.HexNumber));
                            CCDetections.Add(cd,
                                ccd);
                        }

                        // Every listed character, whether found or newly created, records the
                        // origin under originDescription.
                        ccd.AddCollision(originDescription,
                            origin);
                    }

                    // Rewrites the whole file from the updated copy; the write result becomes the
                    // method's result.
                    _hr = WriteToFile(CCDetections,
                        dataFilePath);
                }
            }
            catch (Exception ex)
            {
                // The error carries the exception message plus the origin code point and
                // description, e.g. "CONTEXT: origin unicode:243 desc:~rtl~ ".
                _hr = IdnErrorProvider.GetError("CIdnCharCollisions.UpdateCharCollisions",
                    ex.Message + ";" + FormatContext("origin unicode:--s1-- desc:--s2--",
                        originUnicode.ToString(),
                        originDescription));
            }

            return _hr;
        }


        /// <summary>
        /// Here each table key is the hex code point of the entry to change and each value the
        /// collision to remove from it; keys with no matching entry are skipped.
        /// </summary>
        public ResultBase DeleteCharCollisions(StringTable objIdnCCdChars)
        {
            ResultBase _hr = new SuccessResult();

            try
            {
                IdnCharCollisions idnCCDs = new IdnCharCollisions();

                _hr = idnCCDs.LoadFile(dataFilePath);
                if (_hr.IsValid())
                {
                    ObjectDictionary oCD = idnCCDs.GetCollisions();
                    CharCollision origin = null;

                    int iLimit = objIdnCCdChars.Count();
                    for (int i = 0; i < iLimit; i++)
                    {
                        string sID = objIdnCCdChars.GetKeyAt(i);
                        string cd = objIdnCCdChars.Get(i);

                        // Matched by hex text alone, not by node name.
                        int iOrgIdx = FindCollision(oCD,
                            sID);
                        if (iOrgIdx >= 0)
                        {
                            origin = (CharCollision) oCD.Get(iOrgIdx);
                            origin.RemoveCollision(cd);
                        }
                    }

                    // The copy is written back even when no key matched, and the write result is
                    // returned.
                    _hr = WriteToFile(oCD,
                        dataFilePath);
                }
            }
            catch (Exception ex)
            {
                _hr = IdnErrorProvider.GetError("CIdnCharCollisions.UpdateCharCollisions",
                    ex.Message);
            }

            return _hr;
        }

        /// <summary>
        ///     This methode gets the colleciton of all colision detections.
        /// </summary>
        public ObjectDictionary GetCollisions()
        {
            return collisions;
        }


        /// <summary>
        ///     Identifies the collsion detection item with the corresponding
        ///     unicode value.
        /// </summary>
        /// <param name="objCollisionDetections">the list with CCDdetections</param>
        /// <param name="unicodeHex">the origin unicode</param>
        /// <returns>the index</returns>
        private int FindCollision(ObjectDictionary objCollisionDetections,
            string unicodeHex)
        {
            int idx = -1;

            // Linear scan that stops at the first match and returns -1 when nothing matches; the
            // comparison ignores case, so "00F3" and "00f3" are equal.
            for (int j = 0; (j < objCollisionDetections.Count()) && (idx < 0); j++)
            {
                CharCollision Org = (CharCollision) objCollisionDetections.Get(j);
                if (Org.GetUnicodeHex().ToLower() == unicodeHex.ToLower())
                {
                    idx = j;
                }
            }

            return idx;
        }


        private int FindCollision(ObjectDictionary objCollisionDetections,
            int unicode,
            string key)
        {
            int idx = -1;

            // A key match wins; only without one is the code point scanned, returning the first
            // entry whose GetUnicode() equals it, or -1. E.g. key "~rtl~" absent but an entry with
            // code 243 present gives that entry's index.
            if (objCollisionDetections.Contains(key))
            {
                idx = objCollisionDetections.IndexOfKey(key);
            }

            for (int j = 0; (j < objCollisionDetections.Count()) && (idx < 0); j++)
            {
                CharCollision Org = (CharCollision) objCollisionDetections.Get(j);
                if (Org.GetUnicode() == unicode)
                {
                    idx = j;
                }
            }

            return idx;
        }


        private string GetTimestamp()
        {
            string _ts = "";

            try
            {
                // Day.month.year, a literal T, then 24-hour time; the result is an empty string if
                // formatting throws.
                _ts = DateTime.Now.ToString("dd'.'MM'.'yyyy'T'HH':'mm':'ss");
            }
            catch (Exception ex)
            {
            }

            return _ts;
        }


        /// <summary>
        ///     Saves all Idn Char Collision Informations of the passed
        ///     collection into an xml file.
        /// </summary>
        /// <param name="objCollisionDetections">a collision detection object reference</param>
        /// <param name="filePath">the full path name of the xml file</param>
        private ResultBase WriteToFile(ObjectDictionary objCollisionDetections,
            string filePath)
        {
            ResultBase hr = new SuccessResult();

            try
            {
                // Records a manual-modification note with this timestamp in the shared
                // UpdateController before the XML is built.
                UpdateController objUpdateCtrl = UpdateController.GET_Instance();
                objUpdateCtrl.UpdateMetadata("manually modified",
                    GetTimestamp());

                string _xmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n" + "<idncharcollisions>\n";
                string _rootCloseTag = "</idncharcollisions>\n";

                StringBuilder _sb = new StringBuilder();
                _sb.Append(_xmlHeader);

                int _size = objCollisionDetections.Count();
                // Entries are written in dictionary order, each as its own ToXml fragment between
                // the root tags.
                for (int i = 0; i < _size; i++)
                {
                    CharCollision origin = (CharCollision) objCollisionDetections.Get(i);

                    _sb.Append(origin.ToXml());
                }

                _sb.Append(_rootCloseTag);

                // The existing file is removed first, so OpenOrCreate starts from an empty file
                // and no old bytes remain past the new content.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                System.IO.FileStream fout = new System.IO.FileStream(filePath,
                    System.IO.FileMode.OpenOrCreate,
                    System.IO.FileAccess.Write);

                // StreamWriter(Stream) writes UTF-8, matching the encoding declared in the header;
                // closing the writer flushes it.
                System.IO.StreamWriter writer = new System.IO.StreamWriter(fout);
                writer.Write(_sb.ToString());
                writer.Close();
                fout.Close();
            }
            catch (Exception ex)
            {
                hr = IdnErrorProvider.GetError("CIdnCharCollisions.WriteIdnCCD2File",
                    ex.Message + ";" + FormatContext("config file:--s1--", filePath, ""));
            }

            return hr;
        }

        /// <summary>
        /// Replaces the --s1-- and --s2-- placeholders and prefixes "CONTEXT: "; e.g. "config
        /// file:--s1--" with s1 "a.xml" gives "CONTEXT: config file:a.xml " with a trailing space.
        /// </summary>
        private string FormatContext(string context,
            string s1,
            string s2)
        {
            string _contxt = "CONTEXT: ";
            try
            {
                context = context.Replace("--s1--",
                    s1);
                context = context.Replace("--s2--",
                    s2);
                _contxt += context;
            }
            catch (Exception ex)
            {
            }

            _contxt += " ";
            return _contxt;
        }
    }
}
