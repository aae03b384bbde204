// Stand-in for the app's content server: accounts, tokens, SMS codes and push registrations kept as JSON in the state folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CmsServer
{
    public sealed class UserRecord
    {
        public string id;
        public string phone;
        public string name;
        public string gender;
        public string region;
        public string dateOfBirth;
        public bool dobHidden;
        public string salt;
        public string passwordHash;
        public bool hasPicture;
        public string deviceId;
        public string createdAt;
        public string updatedAt;
    }

    public sealed class TokenRecord
    {
        public string token;
        public string refreshToken;
        public string userId;
        public long expiresAtUnixMs;
    }

    public sealed class CodeRecord
    {
        public string phone;
        public string action;
        public string code;
        public string deviceId;
        public long sentAtUnixMs;
        public long expiresAtUnixMs;
    }

    public sealed class PushRecord
    {
        public string deviceToken;
        public string option;
        public string userId;
        public string updatedAt;
    }

    /// <summary>
    /// All mutable server state. Every public method takes the store's lock; every change is
    /// written straight back to stateDir (users.json, tokens.json, codes.json, push.json,
    /// profile/&lt;id&gt;.jpg).
    /// </summary>
    internal sealed class StateStore
    {
        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        readonly object m_lock = new object();
        readonly string m_dir;
        List<UserRecord> m_users;
        List<TokenRecord> m_tokens;
        List<CodeRecord> m_codes;
        List<PushRecord> m_push;

        public StateStore(string dir)
        {
            m_dir = dir;
            Directory.CreateDirectory(m_dir);
            Directory.CreateDirectory(ProfileDir);
            m_users = Load<UserRecord>("users.json");
            m_tokens = Load<TokenRecord>("tokens.json");
            m_codes = Load<CodeRecord>("codes.json");
            m_push = Load<PushRecord>("push.json");
            m_lastSent.AddRange(m_codes);
        }

        public string ProfileDir { get { return Path.Combine(m_dir, "profile"); } }

        public object Lock { get { return m_lock; } }

        List<T> Load<T>(string file)
        {
            string path = Path.Combine(m_dir, file);
            if (!File.Exists(path)) return new List<T>();
            try
            {
                return JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path), s_json) ?? new List<T>();
            }
            catch (JsonException)
            {
                return new List<T>();
            }
        }

        void Save<T>(string file, List<T> list)
        {
            string path = Path.Combine(m_dir, file);
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(list, s_json), new UTF8Encoding(false));
            File.Move(tmp, path, true);
        }

        static long NowMs { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

        public static string RandomHex(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        public static string HashPassword(string salt, string password)
        {
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        // ---- users ----

        public UserRecord FindUserByPhone(string phone)
        {
            lock (m_lock) return m_users.FirstOrDefault(u => u.phone == phone);
        }

        public UserRecord FindUserById(string id)
        {
            lock (m_lock) return m_users.FirstOrDefault(u => u.id == id);
        }

        /// <summary>Adds the user unless the phone is taken; returns false when it is.</summary>
        public bool AddUser(UserRecord user)
        {
            lock (m_lock)
            {
                if (m_users.Any(u => u.phone == user.phone)) return false;
                m_users.Add(user);
                Save("users.json", m_users);
                return true;
            }
        }

        public void SaveUsers()
        {
            lock (m_lock) Save("users.json", m_users);
        }

        public bool CheckPassword(UserRecord user, string password)
        {
            return user != null && password != null
                && CryptographicOperations.FixedTimeEquals(
                    Encoding.ASCII.GetBytes(HashPassword(user.salt, password)),
                    Encoding.ASCII.GetBytes(user.passwordHash ?? ""));
        }

        public static void SetPassword(UserRecord user, string password)
        {
            user.salt = RandomHex(16);
            user.passwordHash = HashPassword(user.salt, password);
        }

        public string ProfilePicPath(string userId)
        {
            return Path.Combine(ProfileDir, userId + ".jpg");
        }

        // ---- tokens ----

        public TokenRecord IssueToken(string userId, long lifetimeSeconds)
        {
            lock (m_lock)
            {
                long now = NowMs;
                m_tokens.RemoveAll(t => t.expiresAtUnixMs <= now);
                var rec = new TokenRecord
                {
                    token = RandomHex(24),
                    refreshToken = RandomHex(24),
                    userId = userId,
                    expiresAtUnixMs = now + lifetimeSeconds * 1000L,
                };
                m_tokens.Add(rec);
                Save("tokens.json", m_tokens);
                return rec;
            }
        }

        /// <summary>The live token record, or null when unknown or expired (expired ones are dropped).</summary>
        public TokenRecord FindToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            lock (m_lock)
            {
                var rec = m_tokens.FirstOrDefault(t => t.token == token);
                if (rec == null) return null;
                if (rec.expiresAtUnixMs <= NowMs)
                {
                    m_tokens.Remove(rec);
                    Save("tokens.json", m_tokens);
                    return null;
                }
                return rec;
            }
        }

        public void RevokeTokens(string userId)
        {
            lock (m_lock)
            {
                if (m_tokens.RemoveAll(t => t.userId == userId) > 0) Save("tokens.json", m_tokens);
            }
        }

        // ---- SMS codes ----

        public CodeRecord NewCode(string phone, string action, string deviceId, long lifetimeSeconds)
        {
            lock (m_lock)
            {
                long now = NowMs;
                m_codes.RemoveAll(c => c.expiresAtUnixMs <= now || (c.phone == phone && c.action == action));
                var rec = new CodeRecord
                {
                    phone = phone,
                    action = action,
                    code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"),
                    deviceId = deviceId,
                    sentAtUnixMs = now,
                    expiresAtUnixMs = now + lifetimeSeconds * 1000L,
                };
                m_codes.Add(rec);
                Save("codes.json", m_codes);
                return rec;
            }
        }

        /// <summary>True (and the code is used up) when code is the live code for phone+action.</summary>
        public bool ConsumeCode(string phone, string action, string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            lock (m_lock)
            {
                var rec = m_codes.FirstOrDefault(c => c.phone == phone && c.action == action);
                if (rec == null || rec.expiresAtUnixMs <= NowMs || rec.code != code.Trim()) return false;
                m_codes.Remove(rec);
                Save("codes.json", m_codes);
                return true;
            }
        }

        /// <summary>The newest code sent to phone (any action, or the given one), used or not.</summary>
        public string LastCode(string phone, string action)
        {
            lock (m_lock)
            {
                return m_lastSent
                    .Where(c => c.phone == phone && (action == null || c.action == action))
                    .OrderByDescending(c => c.sentAtUnixMs)
                    .Select(c => c.code)
                    .FirstOrDefault();
            }
        }

        readonly List<CodeRecord> m_lastSent = new List<CodeRecord>();

        public void RememberSent(CodeRecord rec)
        {
            lock (m_lock)
            {
                m_lastSent.RemoveAll(c => c.phone == rec.phone && c.action == rec.action);
                m_lastSent.Add(rec);
            }
        }

        // ---- push ----

        public PushRecord SetPush(string deviceToken, string option, string userId)
        {
            lock (m_lock)
            {
                var rec = m_push.FirstOrDefault(p => p.deviceToken == deviceToken);
                if (rec == null)
                {
                    rec = new PushRecord { deviceToken = deviceToken };
                    m_push.Add(rec);
                }
                rec.option = option;
                if (userId != null) rec.userId = userId;
                rec.updatedAt = DateTime.UtcNow.ToString("o");
                Save("push.json", m_push);
                return rec;
            }
        }
    }
}
