/*
 * Resizes a local image to a square avatar, caches it on disk and as a WPF image, and posts it as
 * base64 to the avatar endpoint. SendFile drives the flow: it first sets the static hash from the
 * number, then ResizeImage draws the picture at Settings.SizeAvatar square, SaveImage writes the
 * JPEG to the image folder under that hash and stores the frozen BitmapImage in the static source
 * field, and ToStream plus StreamToBase64 produce the upload payload. Because hash and source are
 * static, each call overwrites them, and the call order matters.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvdaTia
{
    public static class FileUpload
    {
        /// <summary>
        /// Set as a side effect of ResizeImage (through SaveImage), and returned by SendFile only
        /// after the server answers "ok".
        /// </summary>
        private static ImageSource source;
        /// <summary>
        /// Holds the name of the last upload. It must be set before ResizeImage runs, because
        /// SaveImage writes the cache file under it.
        /// </summary>
        private static string hash;
        
        public static ImageSource SendFile(string filename, string number, string prevHash)
        {
            // Done first so the disk cache file and the uploaded filename use the same name.
            hash = GetHash(number);

            try
            {
                string base64 = ResizeImage(filename, Settings.SizeAvatar, Settings.SizeAvatar);

                // ResizeImage returns "" when any step throws, so an empty payload means the image
                // couldn't be read or drawn.
                if(base64 != null && base64 != "")
                {
                    // prevHash goes in as given, without URL encoding, unlike the other fields.
                    string pushQuery = "action=" + HttpUtility.UrlEncode("upload")
                        + "&prev=" + prevHash
                        + "&filename=" + HttpUtility.UrlEncode(hash + ".jpg")
                        + "&base64=" + HttpUtility.UrlEncode(base64)
                        + "&number=" + HttpUtility.UrlEncode(number)
                        + "&username=" + HttpUtility.UrlEncode(Settings.Login);

                    MyWebRequest request = new MyWebRequest(false, false, false, Settings.AvatarUrl, pushQuery);
                    
                    // The reply is trimmed and compared case-insensitively, so " OK\n" counts as
                    // success; any other text is a failure.
                    if (!request.GetResponse.ToLower().Trim().Equals("ok"))
                    {
                        MessageBox.Show("(!)Upload failed. ");
                    }
                    else
                    {
                        MessageBox.Show("Upload succesful !");
                        // Returns the image built during ResizeImage; every failure path,
                        // including exceptions, falls through to null.
                        return source;
                    }
                }
                else
                {
                    MessageBox.Show("(!)Error in resize image.");
                }
            }
            catch (Exception ex)
            {
                Logging.Log("fileupload sendfile", ex);
            }

            return null;
        }
        public static string Hash
        {
            get
            {
                return hash;
            }
        }
        /// <summary>
        /// Builds a 32-character lowercase hex MD5 of the input plus "_" and the current seconds
        /// since the Unix epoch, including the fraction. The same number therefore gives a new name
        /// on each call.
        /// </summary>
        private static string GetHash(string input)
        {
            MD5 md5Hasher = MD5.Create();
            input = input + "_" + ((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
            var data = Encoding.ASCII.GetBytes(input);
            var hashed = md5Hasher.ComputeHash(data);
            
            var sBuilder = new StringBuilder();

            for (int i = 0; i < hashed.Length; i++)
            {
                // "X2" gives two uppercase hex digits per byte, so 16 bytes give 32 characters,
                // which are lowered afterwards.
                sBuilder.Append(hashed[i].ToString("X2"));
            }

            return sBuilder.ToString().ToLower();
        }
        private static byte[] GetBytes(string str)
        {
            var bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
        /// <summary>
        /// Stretches the image to exactly width by height without keeping the aspect ratio; a
        /// 400x200 picture drawn into a 100x100 target is squashed horizontally.
        /// </summary>
        private static string ResizeImage(string filename, int width, int height)
        {
            try
            {
                using (var image = Image.FromFile(filename))
                using (var destImage = new Bitmap(width, height))
                {
                    var destRect = new Rectangle(0, 0, width, height);

                    using (var graphics = Graphics.FromImage(destImage))
                    {
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                        graphics.DrawImage(image, destRect);
                    }

                    // Must run before the bitmap is disposed at the end of the using block; it
                    // also writes the cache file.
                    source = SaveImage(destImage);
                
                    // Encodes as JPEG a second time for the upload, separately from the copy
                    // SaveImage wrote.
                    return StreamToBase64(ToStream(destImage, ImageFormat.Jpeg));
                }
            }
            catch (Exception ex)
            {
                Logging.Log("fileupload resizeimage", ex);
            }

            return "";
        }
        /// <summary>
        /// Converts the drawn bitmap to a frozen BitmapImage and, as a side effect, saves it as
        /// JPEG to the image folder under the current hash with no file extension; returns null if
        /// either step throws.
        /// </summary>
        private static BitmapImage SaveImage(System.Drawing.Bitmap image)
        {
            BitmapImage mainImage = new BitmapImage();

            try
            {
                if (image != null)
                {
                    mainImage.BeginInit();

                    using (var MemoryStream = new MemoryStream())
                    {
                        image.Save(MemoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        image.Save(Settings.FolderImages + hash, System.Drawing.Imaging.ImageFormat.Jpeg);

                        // Rewinds so BitmapImage decodes from the start of the JPEG just written.
                        MemoryStream.Seek(0, SeekOrigin.Begin);
                        mainImage.StreamSource = MemoryStream;

                        mainImage.DecodePixelWidth = Settings.SizeAvatar;
                        // OnLoad makes EndInit read the whole stream now, so the image stays
                        // usable after the MemoryStream is disposed; Freeze lets other threads use
                        // it.
                        mainImage.CacheOption = BitmapCacheOption.OnLoad;

                        mainImage.EndInit();
                        mainImage.Freeze();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("imageconverter convertstream", ex);
                mainImage = null;
            }

            return mainImage;
        }
        private static Stream ToStream(Image image, ImageFormat format)
        {
            var stream = new System.IO.MemoryStream();
            image.Save(stream, format);
            // Rewinds so the caller reads from the first byte.
            stream.Position = 0;
            return stream;
        }
        /// <summary>
        /// Reads the whole stream into a byte array that doubles when full, and returns it as
        /// base64. If the stream can seek, its original position is restored afterwards.
        /// </summary>
        private static string StreamToBase64(Stream stream)
        {
            long position = 0;

            if (stream.CanSeek)
            {
                position = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] buffer = new byte[4096];
                int totalReadBytesCount = 0;
                int readBytesCount;

                while ((readBytesCount = stream.Read(buffer, totalReadBytesCount, buffer.Length - totalReadBytesCount)) > 0)
                {
                    totalReadBytesCount += readBytesCount;

                    // A full buffer doesn't mean the end, so one byte is probed; if present, the
                    // buffer doubles and that byte goes in the next slot. For a 5000-byte stream:
                    // 4096 bytes are read, the probe succeeds, and the buffer becomes 8192 with
                    // 4097 filled. The next read adds 903 to give 5000, then Read returns 0.
                    if (totalReadBytesCount == buffer.Length)
                    {
                        int nextByte = stream.ReadByte();

                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[buffer.Length * 2];

                            Buffer.BlockCopy(buffer, 0, temp, 0, buffer.Length);

                            Buffer.SetByte(temp, totalReadBytesCount, (byte)nextByte);
                            
                            buffer = temp;
                            totalReadBytesCount++;
                        }
                    }
                }

                byte[] bytes = buffer;

                // Trims the unused tail so only the bytes read are encoded; in the 5000-byte case,
                // 5000 of 8192 are copied.
                if (buffer.Length != totalReadBytesCount)
                {
                    bytes = new byte[totalReadBytesCount];
                    Buffer.BlockCopy(buffer, 0, bytes, 0, totalReadBytesCount);
                }

                return Convert.ToBase64String(bytes);
            }
            finally
            {
                // Restores the position on both success and exception.
                if (stream.CanSeek)
                {
                    stream.Position = position;
                }
            }
        }
    }



}
