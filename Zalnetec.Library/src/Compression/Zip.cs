using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Zalnetec.Library.Compression
{
    /// <summary>
    /// Komprimiert Daten/Dateien
    /// </summary>
    public class Zip
    {
        /// <summary>
        /// EventHandler für ProgressChanged
        /// </summary>
        /// <param name="progress"></param>
        public delegate void ProgressChangedEventHandler(int progress);
        /// <summary>
        /// EventHandler für Finished
        /// </summary>
        /// <param name="message"></param>
        public delegate void FinishedEventHandler(string message);

        /// <summary>
        /// Wird bei einem ProgressChange ausgelösst
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Wird bei Fertigstellung ausgelöst
        /// </summary>
        public event FinishedEventHandler Finished;

        /// <summary>
        /// Löst den Event ProgressChanged aus
        /// </summary>
        /// <param name="progress"></param>
        protected void OnProgressChanged(int progress)
        {
            if (ProgressChanged != null)
                ProgressChanged(progress);
        }

        /// <summary>
        /// Löst den Event Finished aus
        /// </summary>
        /// <param name="message"></param>
        protected void OnFinished(string message)
        {
            if (Finished != null)
                Finished(message);
        }

        /// <summary>
        /// Erstellt aus einem Datverzeichnis ein Zip-File
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="password"></param>
        /// <param name="zipFilename"></param>
        public static void Create(string directory, string password, string zipFilename)
        {
            // Existiert das Archivverzeichnis
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException(
                    "Das Verzeichnis '" + directory + "' wurde nicht gefunden");

            // Zip-Task erstellen
            var zip = new ZipFile();
            zip.UseZip64WhenSaving = Zip64Option.AsNecessary;

            // Wird ein Passwort verlangt?
            if (!string.IsNullOrEmpty(password))
                zip.Password = password;

            // Das Verzeichnis mit allen Unterverzeichnissen zu dem Archiv hinzufügen
            zip.AddDirectory(directory);

            // Archiv speichern
            zip.Save(zipFilename);
        }

        /// <summary>
        /// Zip-File in ein Datenverzeichnis Entpacken
        /// </summary>
        /// <param name="zipFilename"></param>
        /// <param name="directory"></param>
        public void Extract(string zipFilename, string password, string directory, bool overwrite)
        {
            // Existiert das Archivverzeichnis
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException(
                    "Das Verzeichnis '" + directory + "' zum Entpacken wurde nicht gefunden");

            // Archiv entpacken-Task erstellen
            using (ZipFile zip = new ZipFile(zipFilename))
            {
                zip.ExtractProgress += (sender, e) =>
                    OnProgressChanged((int)((double)e.BytesTransferred / e.TotalBytesToTransfer * 100));

                // Wird ein Passwort verlangt?
                if (!string.IsNullOrEmpty(password))
                    zip.Password = password;

                ExtractExistingFileAction existingFileAction = ExtractExistingFileAction.DoNotOverwrite;
                if (overwrite)
                    existingFileAction = ExtractExistingFileAction.OverwriteSilently;

                // Archiv komplett entpacken
                zip.ExtractAll(directory, existingFileAction);
            }

            // Event auslösen
            OnFinished("Archiv erfolgreich entpackt");
        }

        /// <summary>
        /// Komprimiert einen Text und gibt den komprimierten Text Base64 zurück
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Compress(string text)
        {
            byte[] array = Encoding.UTF8.GetBytes(text);
            var ms = new MemoryStream();
            byte[] buffer;
            using (var zip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                zip.Write(array, 0, array.Length);

            }
            ms.Position = 0;
            buffer = new byte[ms.Length];
            ms.Read(buffer, 0, buffer.Length);
            var result = new byte[buffer.Length + 4];
            Buffer.BlockCopy(buffer, 0, result, 4, buffer.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(array.Length), 0, result, 0, 4);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Dekompriert einen Text
        /// </summary>
        /// <param name="compressedText"></param>
        /// <returns></returns>
        public static string Decompress(string compressedText)
        {
            byte[] array = Convert.FromBase64String(compressedText);
            using (var ms = new MemoryStream())
            {
                int size = BitConverter.ToInt32(array, 0);
                ms.Write(array, 4, array.Length - 4);
                var result = new byte[size];
                ms.Position = 0;
                using (var zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    int read = 0;
                    int count;
                    while (read < result.Length && (count = zip.Read(result, read, result.Length - read)) > 0)
                        read += count;
                }
                return Encoding.UTF8.GetString(result);
            }
        }

        /// <summary>
        /// Komprimiert eine einzelne Datei und gibt die Daten als bytrarray zurück
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static byte[] CompressFile(string filePath)
        {
            return CompressFiles(new List<string>() { filePath });
        }

        /// <summary>
        /// Komprimiert die angegebenen Dateien in ein tempoäres Verzeichnis und gibt die Daten als bytarray zurück
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public static byte[] CompressFiles(List<string> files)
        {
            string tempFilename = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        (Guid.NewGuid().ToString()) + ".zip");

            using (ZipFile zip = new ZipFile())
            {
                zip.AddFiles(files, false, @"/");
                zip.Save(tempFilename);
            }

            byte[] data = File.ReadAllBytes(tempFilename);
            if (File.Exists(tempFilename))
                File.Delete(tempFilename);

            return data;
        }

        /// <summary>
        /// Komprimiert die angegebenen Dateien in die angegebene Zip-Datei
        /// </summary>
        /// <param name="files"></param>
        /// <param name="zipFile"></param>
        public static void CompressFiles(List<string> files, string zipFile)
        { 
            using (ZipFile zip = new ZipFile())
            {
                zip.AddFiles(files, false, @"/");
                zip.Save(zipFile);
            }
        }

        /// <summary>
        /// Komprimiert die angegebenen Dateien in ein tempoäres Verzeichnis und gibt den Dateiname zurück
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public static string CompressFilesToTempFile(List<string> files)
        {
            string temp = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        (Guid.NewGuid().ToString()) + ".zip");

            CompressFiles(files, temp);

            return temp;
        }

        /// <summary>
        /// Entpackt zipFileData in ein Verzeichnis 
        /// </summary>
        /// <param name="zipFileData"></param>
        /// <param name="directory"></param>
        public static void Extract(byte[] zipFileData, string directory)
        {
            string tempFilename = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        (Guid.NewGuid().ToString()) + ".zip");

            File.WriteAllBytes(tempFilename, zipFileData);

            using (ZipFile zip = new ZipFile(tempFilename))
            {
                zip.ExtractAll(directory, ExtractExistingFileAction.OverwriteSilently);
            }

            if (File.Exists(tempFilename))
                File.Delete(tempFilename);
        }
    }
}
