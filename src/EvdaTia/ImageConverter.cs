/*
 * Supplies avatar images by hash, looking first in the local image folder, then downloading from
 * the avatar service and caching the result to disk. GetImage drives the lookup and falls back to
 * a standard avatar, which is kept in the static standardAvatar field once loaded.
 * SaveFromInternet fetches and stores a file, and ConvertStreamToImage turns a System.Drawing
 * image into a frozen WPF BitmapImage. CleanDirectory removes cached files no longer tied to a
 * conversation or contact.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvdaTia
{
    public class ImageConverter
    {
        /// <summary>
        /// Shared across instances; set when the standard avatar is loaded, and reused for empty
        /// hashes and failed downloads.
        /// </summary>
        public static ImageSource standardAvatar;

        public ImageConverter()
        {
        }

        public ImageSource GetImage(string hash)
        {
            BitmapImage newImage = new BitmapImage();
            bool skipSaveFile = false;

            // An empty hash means the standard avatar, returned from memory when already loaded.
            if (hash == null || hash == "")
            {
                if (standardAvatar != null)
                {
                    return standardAvatar;
                }

                hash = Settings.NameStandardAvatar;
            }

            try
            {
                // A newly created folder has no files, so the download path runs.
                if (!Directory.Exists(Settings.FolderImages))
                {
                    Directory.CreateDirectory(Settings.FolderImages);
                }
                else
                {
                    string[] files = Directory.GetFiles(Settings.FolderImages);
                    foreach (string file in files)
                    {
                        // Matching is a substring test on the full path and the loop keeps going,
                        // so the last matching file wins.
                        if (file.Contains(hash))
                        {
                            // Loading from an in-memory copy of the bytes holds no handle on the
                            // file.
                            MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(file));
                            newImage = ConvertStreamToImage(Image.FromStream(memoryStream));
                            skipSaveFile = true;
                        }
                    }
                }

                if (!skipSaveFile)
                {
                    newImage = SaveFromInternet(hash);
                }

                if (hash == Settings.NameStandardAvatar)
                {
                    standardAvatar = newImage;
                    return standardAvatar;
                }
                else
                {
                    // For a normal hash whose download failed, the standard avatar replaces it; if
                    // that isn't loaded yet, it is downloaded now and cached.
                    if (newImage == null && standardAvatar != null)
                    {
                        return standardAvatar;
                    }
                    else if (newImage == null && standardAvatar == null)
                    {
                        newImage = SaveFromInternet(Settings.NameStandardAvatar);
                        standardAvatar = newImage;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("imageconverter getimage", ex);
            }

            return newImage;
        }
        
        /// <summary>
        /// Downloads the avatar for a hash at Settings.SizeAvatar, saves it as JPEG under the
        /// original name with no extension, and returns it as a BitmapImage. The standard avatar
        /// name is sent as an empty hash. Returns null when the response isn't an image or any
        /// request step fails.
        /// </summary>
        private BitmapImage SaveFromInternet(string hash)
        {
            string originalHash = hash;
            BitmapImage newImage = null;
            try
            {
                if (hash == Settings.NameStandardAvatar)
                {
                    hash = "";
                }
                Image image;

                using (WebResponse response = WebRequest.Create(Settings.Hash + "?size=" + Settings.SizeAvatar + "&hash=" + hash).GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    try
                    {
                        image = System.Drawing.Image.FromStream(stream);
                    }
                    catch (Exception)
                    {
                        System.Console.WriteLine("savefrominternet: ongeldige afbeelding...");
                        return null;
                    }
                    
                    // Saves under the original name so a later GetImage finds it, including for
                    // the standard avatar name.
                    image.Save(Settings.FolderImages + originalHash, System.Drawing.Imaging.ImageFormat.Jpeg);
                    newImage = ConvertStreamToImage(image);
                }
            }
            catch (Exception ex)
            {
                Logging.Log("imageconverter savefrominternet", ex);
            }
            return newImage;
        }

        /// <summary>
        /// Copies the image into a new Bitmap, encodes it as JPEG and decodes it with OnLoad, so
        /// the result survives the streams being disposed. The passed image is disposed here too,
        /// so callers must not use it afterwards. On an exception, the BitmapImage is returned as
        /// it stands.
        /// </summary>
        private BitmapImage ConvertStreamToImage(Image image)
        {
            BitmapImage mainImage = new BitmapImage();

            try
            {
                if (image != null)
                {
                    mainImage.BeginInit();

                    using (var MemoryStream = new MemoryStream())
                    using (var bmp = new Bitmap(image)) // dit convert de image naar een bitmap
                    using (image)
                    {
                        bmp.Save(MemoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                        MemoryStream.Seek(0, SeekOrigin.Begin);
                        mainImage.StreamSource = MemoryStream;

                        mainImage.DecodePixelWidth = Settings.SizeAvatar;
                        mainImage.CacheOption = BitmapCacheOption.OnLoad;

                        mainImage.EndInit();
                        mainImage.Freeze();
                    } 
                }
            }
            catch (Exception ex)
            {
                Logging.Log("imageconverter convertstream", ex);
            }

            return mainImage;
        }

        /// <summary>
        /// Deletes each cached file whose path contains neither the standard avatar name nor a
        /// non-empty hash from App.mc's conversations or App.mt's contacts. The empty-hash check
        /// matters because every path contains "".
        /// </summary>
        public static void CleanDirectory()
        {
            try
            {
                if (Directory.Exists(Settings.FolderImages))
                {
                    string[] files = Directory.GetFiles(Settings.FolderImages);
                    foreach (var file in files)
                    {
                        if (!file.Contains(Settings.NameStandardAvatar) &&
                            !App.mc.ConversationCollection.Any(c => file.Contains(c.Hash) && c.Hash != "")
                            && !App.mt.ContactsCollection.Any(c => file.Contains(c.Hash) && c.Hash != ""))
                        {
                            File.Delete(file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("imageconverter cleandir", ex);
            }
        }

    }
}
