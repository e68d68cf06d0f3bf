using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace framework_library
{
    /// <summary>Shared helpers of the site: session checks, the row-to-object mapping of the data layer, dates and ages, numbers, folders and images.</summary>
    public static partial class utils
    {
        /// <summary>True when the current session holds a value under the key.</summary>
        public static bool verifySession(string key)
        {
            HttpContext context = HttpContext.Current;
            return context != null && context.Session != null && context.Session[key] != null;
        }

        /// <summary>Removes the key from the current session.</summary>
        public static void disposeSession(string key)
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.Session != null)
                context.Session.Remove(key);
        }

        /// <summary>One object of the type for each row, its public properties filled from the columns of the same name.</summary>
        public static ArrayList ConvertDataTableToList(DataTable table, Type type)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow row in table.Rows)
                list.Add(ConvertDataRow(row, type));
            return list;
        }

        public static object ConvertDataRow(DataRow row, Type type)
        {
            object item = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || !row.Table.Columns.Contains(property.Name))
                    continue;
                property.SetValue(item, ConvertValue(row[property.Name], property.PropertyType), null);
            }
            return item;
        }

        public static object ConvertValue(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(bool))
                return value is string ? ((string)value == "1" || ((string)value).Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(value) != 0;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt32(value));
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>The same list as ConvertDataTableToList (rows in order), the rows converted in parallel.</summary>
        public static ArrayList ConvertDataTableToListParallel(DataTable table, Type type)
        {
            return new ArrayList(table.Rows.Cast<DataRow>().AsParallel().AsOrdered().Select(row => ConvertDataRow(row, type)).ToArray());
        }

        // ---- dates and ages ----

        /// <summary>The date stored for "no date" (what an empty date became in the data).</summary>
        public static readonly DateTime EmptyDate = new DateTime(1900, 1, 1);

        private static readonly string[] dateFormats = { "dd/MM/yyyy", "d/M/yyyy", "yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "dd/MM/yyyy HH:mm:ss", "yyyy/MM/dd HH:mm", "yyyy/MM/dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "MMMM yyyy", "yyyy" };

        /// <summary>The date the text holds (dd/MM/yyyy, yyyy/MM/dd, "March 2024", "2024", ...), or EmptyDate when it holds none.</summary>
        public static DateTime formatStringToDate(string value)
        {
            DateTime date;
            value = (value ?? "").Trim();
            if (DateTime.TryParseExact(value, dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                return date;
            return EmptyDate;
        }

        /// <summary>A date (or text holding one) as "yyyy/MM/dd HH:mm", which DateTime.Parse reads back; EmptyDate's text for anything else.</summary>
        public static string fixDate(object value)
        {
            DateTime date = value is DateTime ? (DateTime)value : formatStringToDate(Convert.ToString(value, CultureInfo.InvariantCulture));
            return date.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>The full years from one date to the other.</summary>
        public static oAge FormatAge(DateTime from, DateTime to)
        {
            int years = to.Year - from.Year;
            if (to.Month < from.Month || (to.Month == from.Month && to.Day < from.Day))
                years--;
            return new oAge { years = years };
        }

        /// <summary>The birth date a South African ID number starts with (YYMMDD; a year after this one is of the 1900s).</summary>
        private static bool TryBirthdayFromID(string idNumber, out DateTime birthday)
        {
            birthday = EmptyDate;
            idNumber = (idNumber ?? "").Trim();
            if (idNumber.Length < 6 || !DateTime.TryParseExact(idNumber.Substring(0, 6), "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday))
                return false;
            int year = 2000 + birthday.Year % 100;
            if (year > DateTime.Today.Year)
                year -= 100;
            birthday = new DateTime(year, birthday.Month, birthday.Day);
            return true;
        }

        /// <summary>The birth date of the ID number, or EmptyDate when it starts with none.</summary>
        public static DateTime FormatBirthdayFromID(string idNumber)
        {
            DateTime birthday;
            return TryBirthdayFromID(idNumber, out birthday) ? birthday : EmptyDate;
        }

        /// <summary>"Female" or "Male" by the gender digits of a South African ID number (7th to 10th: below 5000 female), "" when it has none.</summary>
        public static string formatGenderFromID(string idNumber)
        {
            int sequence;
            idNumber = (idNumber ?? "").Trim();
            if (idNumber.Length < 10 || !int.TryParse(idNumber.Substring(6, 4), NumberStyles.None, CultureInfo.InvariantCulture, out sequence))
                return "";
            return sequence < 5000 ? "Female" : "Male";
        }

        /// <summary>The age today of one born on the date, or else of the holder of the ID number (0 when neither tells).</summary>
        public static int CalculateAge(DateTime? birthDate, string idNumber = null)
        {
            DateTime birthday = birthDate ?? EmptyDate;
            if (birthDate.HasValue || TryBirthdayFromID(idNumber, out birthday))
                return Math.Max(0, FormatAge(birthday, DateTime.Today).years);
            return 0;
        }

        // ---- numbers and text ----

        /// <summary>The VAT on the price at the rate (a percentage), to the cent.</summary>
        public static decimal CalculateVAT(decimal vatRate, decimal price)
        {
            return Math.Round(price * vatRate / 100m, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>A number as text with two decimals ("1234.50"; with groups, "1,234.50"); text that is no number stays as it is.</summary>
        public static string returnFormattedDecimal(string value, bool withGroups = false)
        {
            decimal number;
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out number)
                && !decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return value;
            return number.ToString(withGroups ? "#,##0.00" : "0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>The text with only its letters, digits and spaces (for names built from it).</summary>
        public static string stripCharacters(string value)
        {
            return new string((value ?? "").Where(c => char.IsLetterOrDigit(c) || c == ' ').ToArray());
        }

        private const string randomCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>Random letters and digits, in lower case when asked.</summary>
        public static string RandomString(int length, bool lowerCase)
        {
            byte[] bytes = new byte[length];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
                generator.GetBytes(bytes);
            StringBuilder text = new StringBuilder(length);
            foreach (byte b in bytes)
                text.Append(randomCharacters[b % randomCharacters.Length]);
            return lowerCase ? text.ToString().ToLowerInvariant() : text.ToString();
        }

        // ---- folders and images ----

        /// <summary>Creates the folder (a physical path, or a virtual one "~/..." mapped into the site) when it is missing.</summary>
        public static void validateFolder(string path)
        {
            if (path.StartsWith("~") && HostingEnvironment.IsHosted)
                path = HostingEnvironment.MapPath(path);
            Directory.CreateDirectory(path);
        }

        /// <summary>The image resized so that its longest side is size (or to size x size when not proportional).</summary>
        public static void ResizeImage(string sourceFile, string destinationFolder, string fileName, int size, bool proportional, bool deleteSource = false)
        {
            SaveResized(sourceFile, destinationFolder, fileName, deleteSource, (w, h) =>
            {
                if (!proportional)
                    return new Rectangle(0, 0, size, size);
                double scale = (double)size / Math.Max(w, h);
                return new Rectangle(0, 0, Math.Max(1, (int)Math.Round(w * scale)), Math.Max(1, (int)Math.Round(h * scale)));
            });
        }

        /// <summary>The image made no wider than maxWidth (the height in proportion when proportional).</summary>
        public static void ResizeImageMaxWidth(string sourcePath, string destinationFolder, string fileName, bool proportional, bool deleteSource, int maxWidth)
        {
            SaveResized(sourcePath, destinationFolder, fileName, deleteSource, (w, h) =>
                w <= maxWidth ? new Rectangle(0, 0, w, h)
                : new Rectangle(0, 0, maxWidth, proportional ? Math.Max(1, (int)Math.Round((double)h * maxWidth / w)) : h));
        }

        /// <summary>The image scaled to cover width x height and cut to exactly that size around its centre.</summary>
        public static void ResizeCropImagePrecise(string sourceFile, string destinationFolder, string fileName, int width, int height, bool deleteSource)
        {
            SaveResized(sourceFile, destinationFolder, fileName, deleteSource, (w, h) =>
            {
                double scale = Math.Max((double)width / w, (double)height / h);
                int scaledWidth = (int)Math.Ceiling(w * scale), scaledHeight = (int)Math.Ceiling(h * scale);
                return new Rectangle((width - scaledWidth) / 2, (height - scaledHeight) / 2, scaledWidth, scaledHeight);
            }, new Size(width, height));
        }

        /// <summary>
        /// Draws the source image into the rectangle that place gives for its size, on a canvas of the rectangle's
        /// size (or the given one), and saves it as fileName in the destination folder in the source's format.
        /// </summary>
        private static void SaveResized(string sourceFile, string destinationFolder, string fileName, bool deleteSource, Func<int, int, Rectangle> place, Size? canvas = null)
        {
            validateFolder(destinationFolder);
            using (Image source = Image.FromFile(sourceFile))
            {
                Rectangle target = place(source.Width, source.Height);
                Size size = canvas ?? target.Size;
                ImageFormat format = new[] { ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Bmp }.FirstOrDefault(f => f.Guid == source.RawFormat.Guid) ?? ImageFormat.Png;
                using (Bitmap result = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(result))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.DrawImage(source, target);
                    }
                    result.Save(Path.Combine(destinationFolder, fileName), format);
                }
            }
            if (deleteSource)
                File.Delete(sourceFile);
        }
    }
}
