/*
 * Loads a messages bundle from one XML file picked among the subfolders of a root directory by
 * culture, and offers static helpers that scan the same subfolders. The constructor finds the
 * folder, loads its bundle file and passes the parsed document to the inherited LoadDocument. Each
 * bundle file lists culture ids under Lang/Cultures/Culture. A requested id is matched by trimming
 * its last "-" segment until it equals one of those ids, and the folder needing the fewest trims
 * wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Zennetia.SyraLor.Exceptions;
using System.Xml;

namespace Zennetia.SyraLor.Internationalization
{
    public class DirectoryMessagesBundle : MessagesBundle
    {
        private string directory = null;

        public DirectoryMessagesBundle(string rootPath, string bundleFilename, CultureInfo culture, bool debugMode)
            :this(rootPath, bundleFilename, culture.Name, debugMode)
        {
        }

        public DirectoryMessagesBundle(string rootPath, string bundleFilename, string cultureId, bool debugMode)
        {
            // Set before the folder search because LocateBundleDirectory reads ThrowOnError to
            // decide whether an unreadable bundle file throws or is skipped.
            ThrowOnError = debugMode;

            directory = LocateBundleDirectory(rootPath, bundleFilename, cultureId);
            // Null means no Culture node in any subfolder matched the id, not even after the id
            // was trimmed down to an empty string.
            if (directory == null)
                throw new CultureNotAvailableException(String.Format("Culture '{0}' is not available", cultureId));
            
            // Built the same way as the path probed during the search, so the file loaded here is
            // the one whose cultures matched; it is parsed a second time.
            SourcePath =  (directory + Path.DirectorySeparatorChar + bundleFilename);
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(SourcePath);
            LoadDocument(xDoc);
            
        }

        /// <summary>
        /// Maps the first Culture text of each subfolder's bundle to that file's Lang/Desc text. A
        /// missing root yields an empty map, and folders without the file or without Culture nodes
        /// are skipped. Parse errors propagate, and later Culture nodes in a file are not listed.
        /// </summary>
        public static Dictionary<string, string> GetAvailableCultures(string rootPath, string bundleFilename)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();


            DirectoryInfo rootDir = new DirectoryInfo(rootPath);

            if(!rootDir.Exists)
            {
                return retVal;
            }

            // Find all directories
            DirectoryInfo[] Dirs = rootDir.GetDirectories();

            foreach(DirectoryInfo D in Dirs)
            {
                // If the directory contains the expected bundle XML file, then it stands to reason
                // it probably has other related files such as images.  It can be configured
                // as a language pack.
                if(File.Exists( Path.Combine(D.FullName , bundleFilename) ) )
                {
                    // Load it up
                    XmlDocument xD = new XmlDocument();
                    xD.Load(Path.Combine(D.FullName , bundleFilename) );

                    // Get this bundles culture list (principal node only)
                    XmlNodeList xNL = xD.SelectNodes("Lang/Cultures/Culture");
                    if( xNL.Count > 0 )
                    {
                        // Two folders whose first Culture is the same id would make the map
                        // ambiguous, so the scan stops with MessagesBundleException.
                        if( retVal.ContainsKey( xNL[0].InnerText ) )
                        {
                            throw new MessagesBundleException( "Culture " + xNL[0].InnerText + " is defined in more than one folder" );
                        }
                        retVal.Add( xNL[0].InnerText, xD.SelectSingleNode("Lang/Desc").InnerText);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Scores the current culture against every Culture node with the same trimming rule as
        /// LocateBundleDirectory, and returns null when the root is missing or nothing matches.
        /// Each subfolder's bundle file is loaded without first checking that it exists, so Load
        /// throws for a folder that lacks it.
        /// </summary>
        public static string GetDefaultCulture(string rootPath, string bundleFilename)
        {
            // Best match behaviour for Locale , default to null.
            int iHighestMatch = int.MaxValue;
            string sHighestMatch = null;

            DirectoryInfo rootDir = new DirectoryInfo(rootPath);
            if(!rootDir.Exists)
            {
                return null;
            }

            // Find all directories
            DirectoryInfo[] Dirs = rootDir.GetDirectories();

            foreach(DirectoryInfo D in Dirs)
            {
                XmlDocument xD = new XmlDocument();
                xD.Load( String.Concat( D.FullName, Path.DirectorySeparatorChar, bundleFilename ) );
                XmlNodeList xNL = xD.SelectNodes("Lang/Cultures/Culture");

                // Loop through cultures
                foreach( XmlNode xN in xNL )
                {
                    // Reread for each node so that trimming starts from the full name every time.
                    string strLoc = System.Globalization.CultureInfo.CurrentCulture.Name;
                    int iMatchPower = 0;
                    // Ends because each pass either matches, shortens strLoc or stops once strLoc
                    // is already empty.
                    while(true)
                    {
                        if( xN.InnerText.Equals(strLoc) )
                        {
                            if( iMatchPower < iHighestMatch )
                            {
                                iHighestMatch = iMatchPower;
                                sHighestMatch = xNL[0].InnerText;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            if( strLoc.LastIndexOf("-") != -1 )
                            {
                                // "en-au" becomes "en"
                                strLoc = strLoc.Substring(0, strLoc.LastIndexOf("-") );
                                iMatchPower++;
                            }
                            else if( strLoc.Length > 0 )
                            {
                                // "en" becomes ""
                                strLoc = "";
                                iMatchPower++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return sHighestMatch;
        }

        public string Directory
        {
            get{ return directory; }
        }


        // This algorithm provides weight to culture location and therefore
        // finds the best match of available localisations (in a case where a
        // local match is not possible).
        private string LocateBundleDirectory(string rootPath, string bundleFilename, string cultureId)
        {
            // Best match behaviour for Locale , default to null.
            int iHighestMatch = int.MaxValue;
            // Holds a folder path, not a culture id; iHighestMatch is the lowest trim count seen
            // so far.
            string sHighestMatch = null;

            DirectoryInfo rootDir = new DirectoryInfo(rootPath);

            if (!rootDir.Exists)
            {
                // Unlike the static helpers, which give an empty result for a missing root, this
                // path fails with ArgumentException.
                throw new ArgumentException(String.Format("Path {0} does not exist", rootPath));
            }
                
            // Find all directories
            string[] Dirs = System.IO.Directory.GetDirectories(rootPath);

            foreach (string bundleDir in Dirs)
            {
                // Load it up
                XmlDocument xD = new XmlDocument();
                String xmlPath = bundleDir + Path.DirectorySeparatorChar + bundleFilename;

                // A missing file also lands in the catch. Without ThrowOnError the folder is
                // skipped; with it, the first failure aborts the search as an XmlException naming
                // the path.
                try
                {
                    xD.Load(xmlPath);
                    
                }
                catch (Exception e)
                {
                    if (ThrowOnError)
                    {
                        // XML file could not be parsed
                        String msg = String.Format("While parsing \"{0}\": {1}", xmlPath, e.Message);
                        throw new XmlException(msg, e);
                    }
                    // Skip folder
                    continue;
                }

                // Get this bundles culture list
                // Can be more than one because say: en-AU, and en-GB may apply
                // to the same bundle contents and be defined in culture section
                // of the xml file.
                XmlNodeList xNL = xD.SelectNodes("Lang/Cultures/Culture");

                // Loop through cultures
                foreach (XmlNode xN in xNL)
                {
                    string loc = cultureId;
                    int matchPower = 0;

                    while (true)
                    {


                        if (xN.InnerText.Equals(loc))
                        {
                            // if a close match exists drop out.
                            if (matchPower < iHighestMatch)
                            {
                                // The strict comparison keeps the first folder found when two
                                // folders match with the same trim count. Example: for "en-AU", a
                                // folder listing "en-AU" scores 0, one listing "en" scores 1, and
                                // one with an empty Culture node scores 2.
                                iHighestMatch = matchPower;
                                sHighestMatch = bundleDir;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Trimming goes one segment at a time: "zh-Hant-TW" becomes "zh-Hant"
                            // and then "zh", each step adding one to matchPower.
                            if (loc.LastIndexOf("-") != -1)
                            {
                                // "en-au" becomes "en"
                                loc = loc.Substring(0, loc.LastIndexOf("-"));
                                matchPower++;
                            }
                            else if (loc.Length > 0)
                            {
                                // "en" becomes ""
                                loc = "";
                                matchPower++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return sHighestMatch;
        }
    }
}
