/*
 * Keeps one static map from session id to user that every caller shares; adding an existing id
 * replaces its user.
 */
using System.Collections.Generic;
using AccompanyPC.Models;

namespace AccompanyPC.Class
{
    public class SessionManager
    {
        private static Dictionary<string, ACCoUser> Sessions = new Dictionary<string, ACCoUser>();

        public static void AddSession(string sessionId, ACCoUser user)
        {
            Sessions[sessionId] = user;
        }

        public static void RemoveSession(string sessionId)
        {
            // An id with no entry is left alone, with no error.
            Sessions.Remove(sessionId);
        }

        /// <summary>
        /// Returns null instead of throwing when the id is absent.
        /// </summary>
        public static ACCoUser GetSession(string sessionId)
        {
            if (Sessions.ContainsKey(sessionId))
            {
                return Sessions[sessionId];
            }
            return null;
        }
    } // public class
} // namespace
