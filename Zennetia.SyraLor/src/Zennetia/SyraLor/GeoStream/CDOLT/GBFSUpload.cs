/*
 * Takes uploads into the custom data folder over HTTP, after first checking the GeoStream server
 * licence. A request with a camfile query value saves the first posted file under that name.
 * Otherwise, each request carries one chunk of a data file: the id selects the destination name
 * through CDOLT.ReadUploadLayerName, the body is written at the given byte offset, and the offset
 * is appended as a line to "{id}.UPLOAD". Every file name goes through ResolveInDataFolder, and a
 * request whose name resolves outside that folder is ignored.
 */
using System;
using System.IO;
using System.Web;
using Zennetia.SyraLor.Internal;


namespace Zennetia.SyraLor.GeoStream.CDOLT
{
    public class GBFSUpload : IHttpHandler
    {
        public GBFSUpload()
        {
        }
        
        

        public bool IsReusable
        {
            get
            {
                // The handler keeps no per-request state in fields, so ASP.NET may reuse one
                // instance for many requests.
                return true;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            SyraLorLicense.RequireGeoStreamServer();
            if (context.Request.QueryString["camfile"] != null)
            {
                UploadCamFromRequest(context);
                return;
            }

            // A chunk request without both id and offset is dropped silently, and no response body
            // is written.
            if (context.Request.QueryString["offset"] == null || context.Request.QueryString["id"] == null )
            {
                return;
            }

            String id = context.Request.QueryString["id"];
            // Int32.Parse throws on a non-numeric offset, so such a request fails instead of
            // writing anything.
            int offset = Int32.Parse( context.Request.QueryString["offset"]);
            
            string finalFileName = CDOLT.ReadUploadLayerName(id);
            string destFileName = ResolveInDataFolder(finalFileName);
            string tempFileName = ResolveInDataFolder(id + ".UPLOAD");
            if (destFileName == null || tempFileName == null)
            {
                return;
            }

            // This is the first chunk, create the file.
            if (offset == 0)
            {
                // The first chunk creates or empties the destination file; later chunks open it
                // with FileMode.Open, so they need it to exist already.
                File.Create(destFileName).Close();
            }

            BinaryReader reader = new BinaryReader(context.Request.InputStream);

            // Read entire request to memory.
            byte[] requestinmem = reader.ReadBytes((int)context.Request.InputStream.Length);

            // Write the offset applied to the file.
            using (StreamWriter sw = File.AppendText(tempFileName))
            {
                using (FileStream file = new FileStream(destFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                {
                    // Writing at the given position lets chunks arrive in any order, e.g. a chunk
                    // with offset 65536 lands at byte 65536 whether or not earlier chunks are
                    // written yet.
                    file.Seek(offset, SeekOrigin.Begin);
                    file.Write(requestinmem, 0, requestinmem.Length);
                    // The offset is logged only after its chunk is written, so each line in the
                    // .UPLOAD file marks a chunk that reached the destination file.
                    sw.WriteLine(offset);
                }
            }


        }

        private void UploadCamFromRequest(HttpContext context)
        {
            string filename = context.Request.QueryString["camfile"];
            string targetPath = ResolveInDataFolder(filename);
            if (targetPath == null)
            {
                return;
            }
            // Only the first posted file is saved, and SaveAs overwrites any file already at that
            // path.
            HttpPostedFile file = context.Request.Files[0];
            file.SaveAs(targetPath);
        }

        private static string ResolveInDataFolder(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string folder = CDOLT.CustomDataFolder;
            // An empty data folder setting falls back to the current directory.
            string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator keeps the prefix test from matching a sibling folder,
                // e.g. a base of "C:\data\" does not match "C:\data2\x".
                baseFolder += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            // A null result means the name resolves outside the folder (for example
            // "..\web.config") or resolves to the folder itself.
            if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) || fullPath.Length == baseFolder.Length)
            {
                return null;
            }
            return fullPath;
        }
    }
}
