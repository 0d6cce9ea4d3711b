// Stand-in for the legacy upload site: a lenient multipart/form-data reader that takes "\n" or "\r\n" line ends.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace TrackerService
{
    /// <summary>
    /// Splits a multipart body into its parts by name. The legacy client writes its lines with
    /// "\n" ends, which the framework's form reader refuses, so this reads the raw bytes.
    /// </summary>
    public static class MultipartBody
    {
        public static Dictionary<string, byte[]> Read(byte[] body, string contentType)
        {
            var parts = new Dictionary<string, byte[]>();
            var boundary = Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)").Groups[1].Value;
            if (boundary.Length == 0)
            {
                return parts;
            }

            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var at = body.AsSpan().IndexOf(delimiter);
            while (at >= 0)
            {
                var from = at + delimiter.Length;
                var length = body.AsSpan(from).IndexOf(delimiter);
                if (length < 0)
                {
                    break;
                }

                ReadPart(body.AsSpan(from, length).ToArray(), parts);
                at = from + length;
            }

            return parts;
        }

        /// <summary>
        /// A part is a line break, header lines, an empty line, then the content up to the line
        /// break that comes before the next delimiter.
        /// </summary>
        static void ReadPart(byte[] part, Dictionary<string, byte[]> parts)
        {
            string name = null;
            var pos = Array.IndexOf(part, (byte)'\n') + 1;
            while (pos > 0)
            {
                var end = Array.IndexOf(part, (byte)'\n', pos);
                if (end < 0)
                {
                    return;
                }

                var line = Encoding.UTF8.GetString(part, pos, end - pos).TrimEnd('\r');
                pos = end + 1;
                if (line.Length == 0)
                {
                    break;
                }

                var match = Regex.Match(line, "^Content-Disposition:.*\\bname=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    name = match.Groups[1].Value;
                }
            }

            var stop = part.Length;
            if (stop > pos && part[stop - 1] == '\n')
            {
                stop--;
            }

            if (stop > pos && part[stop - 1] == '\r')
            {
                stop--;
            }

            if (name != null && pos > 0)
            {
                parts[name] = part[pos..stop];
            }
        }
    }
}
