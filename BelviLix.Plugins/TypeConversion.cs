/*
 * Converts values to and from space-separated text and supplies small generic helpers. NPVtoString
 * formats one value with the invariant culture, and GetSpaceDelimeteredString joins values through
 * it. GetListFromSpaceDelimeteredString splits such text back into a list of IConvertible values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins
{
    public class TypeConversion
    {
        #region [Static Methods]
        /// <summary>
        /// Points and vectors become "X Y Z", so Point3D(1.5, 2, -3) gives "1.5 2 -3"; double,
        /// float and decimal use a period as decimal separator under any culture; other types use
        /// their own ToString, and a null reference throws.
        /// </summary>
        public static string NPVtoString<T>(T obj)
        {
            StringBuilder sb = new StringBuilder();
            if (obj is Point3D)
            {
                Point3D p = (Point3D)(object)obj;
                sb.AppendFormat("{0} {1} {2}",
                                p.X.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                p.Y.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                p.Z.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (obj is Vector3D)
            {
                Vector3D p = (Vector3D)(object)obj;
                sb.AppendFormat("{0} {1} {2}",
                                p.X.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                p.Y.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                p.Z.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (obj is double)
            {
                sb.Append(((double)(object)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (obj is float)
            {
                sb.Append(((float)(object)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (obj is decimal)
            {
                sb.Append(((decimal)(object)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                sb.Append(obj.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each point in the sequence adds three tokens, so two points yield six space-separated
        /// numbers.
        /// </summary>
        public static string GetSpaceDelimeteredString<T>(IEnumerable<T> vals)
        {
            StringBuilder sb = new StringBuilder();
            foreach (T d in vals)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(NPVtoString(d));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null or empty text gives an empty list; otherwise each token between single spaces must
        /// convert to T, so a double space makes an empty token that numeric types reject.
        /// </summary>
        public static List<T> GetListFromSpaceDelimeteredString<T>(string vals) where T : IConvertible
        {
            List<T> lst = new List<T>();
            if (!string.IsNullOrEmpty(vals))
            {
                var split = vals.Split(' ');
                for (int i = 0; i < split.Length; ++i)
                {
                    lst.Add((T)Convert.ChangeType(split[i], typeof(T)));
                }
            }
            return lst;
        }

        /// <summary>
        /// min is tested first, so Clamp(12, 0, 10) returns 10 and Clamp(-1, 0, 10) returns 0; if
        /// min exceeds max, values below min still return min.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;

            if (value.CompareTo(max) > 0)
                return max;

            return value;
        }

        /// <summary>
        /// Yields each item lazily as I; the constraint guarantees the upcast.
        /// </summary>
        public static IEnumerable<I> ConvertCollectionToCollectionOf<T, I>(IList<T> lst) where T : I
        {
            foreach (var o in lst)
            {
                yield return o;
            }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, so { 0x0A, 0xFF } gives "0aff".
        /// </summary>
        public static string ByteArrayToHexString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        #endregion [Static Methods]
    }
}
