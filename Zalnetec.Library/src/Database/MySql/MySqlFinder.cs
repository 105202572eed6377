/*
 * Finds the full path of a MySQL console tool by checking a fixed list of install directories, and
 * returns the bare name if none has it. The constructor fills the shared static list that
 * PathToConsole reads, and each new instance replaces that list.
 */
using System.Collections.Generic;
using System.IO;

namespace Zalnetec.Library.Database.MySql
{
    public class MySqlFinder
    {

        /// <summary>
        /// Static, so all instances share it. It stays null until the first constructor call.
        /// </summary>
        private static IList<string> directories = null;

        public MySqlFinder()
        {
            directories = new List<string>();
            directories.Add(@"C:\Program Files\xampp\mysql\bin");
            directories.Add(@"C:\Programme\xampp\mysql\bin");
            directories.Add(@"C:\xampp\mysql\bin");
            directories.Add(@"C:\Program Files (x86)\xampp\mysql\bin");
            directories.Add(@"C:\Programme (x86)\xampp\mysql\bin");
            directories.Add(@"C:\Program Files\MySQL\MySQL Server 5.7\bin");
            directories.Add(@"C:\Program Files\MySQL\MySQL Server 5.6\bin");
            directories.Add(@"C:\Program Files\MySQL\MySQL Server 5.1\bin");
            directories.Add(@"C:\Programme\MySQL\MySQL Server 5.1\bin");
            directories.Add(@"C:\Program Files\MySQL\MySQL Server 5.7\bin");
            directories.Add(@"C:\Program Files\MySQL\MySQL Server 5.5\bin");
            directories.Add(@"C:\Programme\MySQL\MySQL Server 5.5\bin");
            directories.Add(@"C:\Program Files (x86)\MySQL\MySQL Server 5.5\bin");
            directories.Add(@"C:\Program Files\BitNami Redmine Stack_2.1.0\mysql\bin");
            directories.Add(@"D:\webserver\MySQL\bin");
        }


        /// <summary>
        /// Checks directories in list order and returns the first match. For example, "mysql.exe"
        /// found only in C:\xampp\mysql\bin returns C:\xampp\mysql\bin\mysql.exe.
        /// </summary>
        public string PathToConsole(string name)
        {
            foreach(string dir in directories)
            {                
                if (File.Exists(Path.Combine(dir, name)))
                    return Path.Combine(dir, name);
            }            
            // With no match the name comes back unchanged, not null.
            return name;        
        }       

        public static string MySql = "mysql.exe";

        public static string MySqlDump = "mysqldump.exe";

    }
}
