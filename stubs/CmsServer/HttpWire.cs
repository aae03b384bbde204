// Stand-in for the app's content server: a small HTTP/1.1 reader/writer (origin-form and proxy absolute-form requests).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CmsServer
{
    /// <summary>One parsed HTTP request.</summary>
    public sealed class HttpRequestData
    {
        public string Method;
        /// <summary>The request target exactly as it appeared on the request line.</summary>
        public string RawTarget;
        /// <summary>True when the request line carried an absolute URI (proxy form).</summary>
        public bool AbsoluteForm;
        /// <summary>Host name without port: from the absolute URI, else from the Host header.</summary>
        public string Host;
        /// <summary>Path part of the target, still percent-encoded.</summary>
        public string Path;
        /// <summary>Query part of the target without the '?', still percent-encoded ("" if none).</summary>
        public string Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = Array.Empty<byte>();

        public string Header(string name)
        {
            string v;
            return Headers.TryGetValue(name, out v) ? v : null;
        }
    }

    /// <summary>One HTTP response to write.</summary>
    public sealed class HttpResponseData
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = Array.Empty<byte>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal sealed class HttpParseException : Exception
    {
        public readonly int Status;
        public HttpParseException(int status, string msg) : base(msg) { Status = status; }
    }

    internal static class HttpWire
    {
        const int MaxHeaderBytes = 64 * 1024;
        const int MaxBodyBytes = 32 * 1024 * 1024;

        /// <summary>Reads one request; returns null when the peer closed before sending anything.</summary>
        public static HttpRequestData Read(Stream stream)
        {
            var buf = new byte[8192];
            var head = new MemoryStream();
            int headerEnd = -1;
            while (headerEnd < 0)
            {
                int n = stream.Read(buf, 0, buf.Length);
                if (n <= 0)
                {
                    if (head.Length == 0) return null;
                    throw new HttpParseException(400, "incomplete request head");
                }
                head.Write(buf, 0, n);
                headerEnd = IndexOfHeaderEnd(head.GetBuffer(), (int)head.Length);
                if (headerEnd < 0 && head.Length > MaxHeaderBytes)
                    throw new HttpParseException(431, "request head too large");
            }

            byte[] all = head.ToArray();
            string headText = Encoding.ASCII.GetString(all, 0, headerEnd);
            int bodyStart = headerEnd + 4;
            byte[] leftover = new byte[all.Length - bodyStart];
            Array.Copy(all, bodyStart, leftover, 0, leftover.Length);

            var lines = headText.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var req = new HttpRequestData();
            var parts = lines[0].Split(' ');
            if (parts.Length < 3 || !parts[2].StartsWith("HTTP/", StringComparison.Ordinal))
                throw new HttpParseException(400, "bad request line");
            req.Method = parts[0].ToUpperInvariant();
            req.RawTarget = parts[1];
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.Length == 0) continue;
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                string existing;
                if (req.Headers.TryGetValue(name, out existing)) req.Headers[name] = existing + ", " + value;
                else req.Headers[name] = value;
            }
            ParseTarget(req);

            string cl = req.Header("Content-Length");
            if (cl != null)
            {
                long len;
                if (!long.TryParse(cl, NumberStyles.None, CultureInfo.InvariantCulture, out len))
                    throw new HttpParseException(400, "bad Content-Length");
                if (len > MaxBodyBytes) throw new HttpParseException(413, "body too large");
                req.Body = ReadExactly(new PrefixedStream(leftover, stream), (int)len);
            }
            return req;
        }

        static void ParseTarget(HttpRequestData req)
        {
            string target = req.RawTarget;
            string pathAndQuery;
            int schemeEnd = target.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd > 0 && !target.StartsWith("/", StringComparison.Ordinal))
            {
                req.AbsoluteForm = true;
                string rest = target.Substring(schemeEnd + 3);
                int end = rest.IndexOfAny(new[] { '/', '?', '#' });
                string authority = end < 0 ? rest : rest.Substring(0, end);
                pathAndQuery = end < 0 ? "/" : rest.Substring(end);
                if (pathAndQuery.StartsWith("?", StringComparison.Ordinal)) pathAndQuery = "/" + pathAndQuery;
                req.Host = HostOnly(authority);
            }
            else
            {
                pathAndQuery = target;
                req.Host = HostOnly(req.Header("Host") ?? "");
            }
            int hash = pathAndQuery.IndexOf('#');
            if (hash >= 0) pathAndQuery = pathAndQuery.Substring(0, hash);
            int q = pathAndQuery.IndexOf('?');
            req.Path = q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q);
            req.Query = q < 0 ? "" : pathAndQuery.Substring(q + 1);
        }

        static string HostOnly(string authority)
        {
            int at = authority.LastIndexOf('@');
            if (at >= 0) authority = authority.Substring(at + 1);
            if (authority.StartsWith("[", StringComparison.Ordinal))
            {
                int close = authority.IndexOf(']');
                return close > 0 ? authority.Substring(1, close - 1) : authority;
            }
            int colon = authority.IndexOf(':');
            return (colon >= 0 ? authority.Substring(0, colon) : authority).ToLowerInvariant();
        }

        static int IndexOfHeaderEnd(byte[] b, int len)
        {
            for (int i = 0; i + 3 < len; i++)
                if (b[i] == '\r' && b[i + 1] == '\n' && b[i + 2] == '\r' && b[i + 3] == '\n') return i;
            return -1;
        }

        static byte[] ReadExactly(Stream s, int len)
        {
            var result = new byte[len];
            int off = 0;
            while (off < len)
            {
                int n = s.Read(result, off, len - off);
                if (n <= 0) throw new HttpParseException(400, "body shorter than Content-Length");
                off += n;
            }
            return result;
        }

        public static void Write(Stream stream, HttpResponseData res, bool omitBody)
        {
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(res.Status.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(Reason(res.Status)).Append("\r\n");
            sb.Append("Content-Type: ").Append(res.ContentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(res.Body.Length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("Server: CmsServer-stub\r\n");
            foreach (var h in res.Headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            sb.Append("Connection: close\r\n\r\n");
            var headBytes = Encoding.UTF8.GetBytes(sb.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            if (!omitBody && res.Body.Length > 0) stream.Write(res.Body, 0, res.Body.Length);
            stream.Flush();
        }


        public static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 409: return "Conflict";
                case 413: return "Payload Too Large";
                case 431: return "Request Header Fields Too Large";
                case 500: return "Internal Server Error";
                case 502: return "Bad Gateway";
                default: return "Status";
            }
        }

        /// <summary>Reads the bytes already buffered with the head first, then the socket.</summary>
        sealed class PrefixedStream : Stream
        {
            readonly byte[] m_prefix;
            int m_pos;
            readonly Stream m_inner;
            public PrefixedStream(byte[] prefix, Stream inner) { m_prefix = prefix; m_inner = inner; }
            public override int Read(byte[] buffer, int offset, int count)
            {
                if (m_pos < m_prefix.Length)
                {
                    int n = Math.Min(count, m_prefix.Length - m_pos);
                    Array.Copy(m_prefix, m_pos, buffer, offset, n);
                    m_pos += n;
                    return n;
                }
                return m_inner.Read(buffer, offset, count);
            }
            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
