/*
 * Wraps an INI file through the IniParser library. The constructor parses the whole file once into
 * memory. Read and IsSectionExists answer from that cached data. Write changes the cache and then
 * rewrites the entire file, while EnumSections rescans the raw file lines on disk.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using IniParser;
using IniParser.Model;
using IniParser.Parser;

namespace DeployLanguagePack.Tool
{
	internal class IniFileEx
	{
        #region Protected ----------------------

        protected string FileName { get; set; }
       #endregion  -------------------------------

        #region Constructor --------------------------------------------------
        public IniFileEx(string fileName, Encoding fileEncoding)
		{
			// The file must already exist; a missing file throws FileNotFoundException with the
			// path as its message.
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException(fileName);
			}

			FileName = fileName;
            parser = new FileIniDataParser();
            data = parser.ReadFile(FileName, fileEncoding);
		}
        #endregion ------------------------------ 
        #region Public Methods  ------------------------------------------------

        public void Write(string Section, string Key, string Value, Encoding fileEncoding)
        {          
            // Each call rewrites the whole file from the in-memory data, so changes made to the
            // file by others since construction are lost.
            data[Section][Key] = Value;
            parser.WriteFile(FileName, data, fileEncoding);
        }

        public string Read(string Section, string Key)
        {
            StringBuilder strb = new StringBuilder(1024);

            strb.Clear();
            // A missing section or key yields "" rather than null.
            if (data != null && data[Section] != null && data[Section][Key] != null)
            {
                strb.Append(data[Section][Key]);
            }
            else
            {
                strb.Append("");
            }
                        
            return strb.ToString();
        }

        public bool IsSectionExists(string Section)
        {
            // A section that exists but holds no keys is reported as absent.
            if(data != null && data[Section] != null && data[Section].Count>0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Nothing is released here, because the file is opened only inside individual calls.
        /// </summary>
        public void Dispose()
		{
		}

        public List<string> EnumSections()
        {
            List<string> res = new List<string>();
            // Only lines starting with '[' in the first column count, so an indented header is
            // skipped. For example, "[General]" yields "General".
            foreach (string s in File.ReadAllLines(FileName))
            {
                if (s.StartsWith("["))
                {
                    res.Add(s.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' }));
                }
            }
            return res;
        }
        #endregion ---------------------------------

        #region private ------------------------------------
        IniParser.FileIniDataParser parser;
        IniParser.Model.IniData data;
        #endregion ----------------------------------------
    }
}
