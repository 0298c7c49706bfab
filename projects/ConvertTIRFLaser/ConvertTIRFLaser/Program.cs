/*
 * Copies the LaserLines element from MTBComponents_TIRFLaser.xml into UserComponents.xml, both
 * found in a directory given on the command line. It exits quietly when the source file or its
 * LaserLines element is absent. It also exits when the user file already holds a LaserLines
 * element, so repeated runs leave the file unchanged. A missing user file is first built from an
 * in-memory skeleton.
 */
using System;
using System.IO;
using System.Xml;

namespace ConvertTIRFLaser
{
    class Program
    {
        static void Main(string[] args)
        {
            if ( args.Length < 1 )
            {
                Console.WriteLine("Usage:");
                Console.WriteLine("     ConvertTIRFLaser basepath");
                Console.WriteLine("");
                Console.WriteLine("Example:");
                Console.WriteLine("     ConvertTIRFLaser \"C:\\Documents and Settings\\All Users\\Application Data\\CalraLin\\MTB2004\"");
                return;
            }

            string dir = args[ 0 ];
            // Paths are built by plain concatenation, so one backslash is appended; "C:\data"
            // becomes "C:\data\".
            if ( ! dir.EndsWith( "\\" ) )
                dir += "\\";
            string filepath_MTBComponents_TIRFLaser = dir + "MTBComponents_TIRFLaser.xml";
            string filepath_UserComponents = dir + "UserComponents.xml";

            if ( ! File.Exists( filepath_MTBComponents_TIRFLaser ) )
                return; // not installed

            XmlDocument doc_MTBComponents_TIRFLaser = new XmlDocument();
            doc_MTBComponents_TIRFLaser.Load( filepath_MTBComponents_TIRFLaser );
            XmlNode laserLines = doc_MTBComponents_TIRFLaser.SelectSingleNode( "//LaserLines" );
            if ( laserLines == null )
                return; // cannot find data

            XmlDocument doc_UserComponents = new XmlDocument();
            if ( File.Exists( filepath_UserComponents ) )
            {
                doc_UserComponents.Load( filepath_UserComponents );
            }
            else
            {
                // The skeleton supplies a UserComponents root, which the later "/UserComponents"
                // lookup relies on.
                doc_UserComponents.LoadXml( "<?xml version='1.0' encoding='utf-8'?>" + "<!-- ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++ -->" + "<!--                          UserComponents.xml                            -->" + "<!--                                                                        -->" + "<!--           Contains all user defined nodes for MTBComponents.xml.       -->" + "<!--             Copyright CalraLin BraroNo GmbH 2003-2009           -->" + "<!-- ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++ -->" + "<UserComponents Name='UserComponents'>" + "  <Nodes/>" + "</UserComponents>" );
            }
            // The search covers the whole document, so a LaserLines element at any depth counts as
            // already converted.
            if ( doc_UserComponents.SelectSingleNode( "//LaserLines" ) != null )
                return; // nothing to do

            // The deep import copies the whole subtree, because a node owned by the source
            // document cannot be appended to another document directly.
            XmlNode nodeToInsert = doc_UserComponents.ImportNode( laserLines, true );
            XmlNode userComponentsNode = doc_UserComponents.SelectSingleNode( "/UserComponents" );
            // The copy becomes a child of the root, beside Nodes rather than inside it.
            userComponentsNode.AppendChild( nodeToInsert );
            // Only the user file is written; the source file is only read.
            doc_UserComponents.Save( filepath_UserComponents );
        }
    }
}
