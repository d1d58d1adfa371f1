/*
 * Unit tests of the Mitenia2 helpers: server event texts and priority, hex and hash formatting,
 * byte array comparison, SQL date text, and SessionDispatcher both across HTTP requests and on its
 * own in memory. The web session test builds HttpContext objects with in-process session state and
 * runs in a separate application domain through WebRequests.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Mitenia2;
using Mitenia2.Enums;
using MiteniaServer;
using Xunit;

namespace Tests
{
    public class Mitenia2Tests
    {
        [Fact]
        public void ServerEventTextsForStartStopAndJobWarning()
        {
            Assert.Equal("Mitenia server started: 1.0", new MiteniaServerEvent("s", MiteniaEventTypes.MiteniaServerStarted, 0, "1.0").ToMessage());
            Assert.Equal("Mitenia server stopped: 1.0", new MiteniaServerEvent("s", MiteniaEventTypes.MiteniaServerStopped, 0, "1.0").ToMessage());
            MiteniaServerEvent warning = new MiteniaServerEvent("s", MiteniaEventTypes.JobRegistrationWarning, 0, "1.0");
            Assert.Equal("Warning: one or more jobs' registration was unsuccessful!", warning.ToMessage());
            Assert.Equal(5, warning.Priority);
            // UPTIME has no text of its own here and falls to the unknown-event message.
            Assert.Equal("Unknown Mitenia Server event occured.", new MiteniaServerEvent("s", MiteniaEventTypes.UPTIME, 0, "1.0").ToMessage());
        }

        [Fact]
        public void NoEventTypeTakesTheExceptionId()
        {
            // Log entry type 2 is the one ServiceTests expects on NLog_Exception entries, so no
            // server event type may use it.
            Assert.DoesNotContain(2, (int[])Enum.GetValues(typeof(MiteniaEventTypes)));
        }

        [Fact]
        public void Hash2StrPadsEachByteToTwoHexDigits()
        {
            // Each byte becomes two hex digits after a 0x prefix: 0x0A gives 0A, 0xFF gives FF and
            // 0x00 gives 00; null gives an empty string.
            Assert.Equal("0x0AFF00", StringTools.Hash2Str(new byte[] { 0x0A, 0xFF, 0x00 }));
            Assert.Equal("", StringTools.Hash2Str(null));
        }

        [Fact]
        public void GetHashIsSha1OfUtf16()
        {
            // SHA-1 of "abc" in UTF-16LE.
            Assert.Equal("0x9F04F41A848514162050E3D68C1A7ABB441DC2B5", StringTools.Hash2Str(StringTools.GetHash("abc")));
        }

        [Fact]
        public void CompareByteArrays()
        {
            // Two nulls are equal; null against an empty array is not, nor are arrays of different
            // length or content.
            Assert.True(CompareTools.CompareByteArrays(null, null));
            Assert.False(CompareTools.CompareByteArrays(null, new byte[0]));
            Assert.False(CompareTools.CompareByteArrays(new byte[] { 1 }, new byte[] { 1, 2 }));
            Assert.False(CompareTools.CompareByteArrays(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.True(CompareTools.CompareByteArrays(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
        }

        [Fact]
        public void DateTime2SqlIsMonthDayYearWithPaddedMilliseconds()
        {
            // Month, day and year, then hour, minute and second without padding, and milliseconds
            // padded to three digits: 45 ms gives .045.
            Assert.Equal("3/7/2004 9:5:2.045", ConvertTools.DateTime2SQL(new DateTime(2004, 3, 7, 9, 5, 2, 45)));
        }

        class WebControl : AbstractControlWebservice
        {
            public WebControl() : base(null, null, null) { }
            /// <summary>
            /// Exposes the session that GetSession picks for the current request.
            /// </summary>
            public SessionDispatcher Session { get { return GetSession(); } }
        }

        /// <summary>
        /// Builds a request context carrying an in-process session with the given id and a
        /// 20-minute timeout.
        /// </summary>
        static HttpContext Request(string sessionId)
        {
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(sessionId, new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return context;
        }

        /// <summary>
        /// Runs in an application domain of its own: under Mono, an HttpContext turns the settings
        /// that the other tests read into a web application's. Returns what each request saw.
        /// </summary>
        public class WebRequests : MarshalByRefObject
        {
            public string Run()
            {
                // The shared dispatcher is set once, as NMainControl does without an HTTP session.
                AbstractControlWebservice.SetSession(new SessionDispatcher(new Hashtable()));
                WebControl control = new WebControl();
                HttpContext first = Request("first"), second = Request("second");

                // Trace: the first request sets center 5 and completes authentication; the second
                // sees its own id, center -1 and False; back on the first, center 5 is still
                // there, giving "first second -1 False 5".
                HttpContext.Current = first;
                control.Session.CenterID = 5;
                control.Session.AuthCompleted = true;
                string seen = control.Session.SessionId;
                HttpContext.Current = second;
                seen += " " + control.Session.SessionId + " " + control.Session.CenterID + " " + control.Session.AuthCompleted;
                HttpContext.Current = first;
                return seen + " " + control.Session.CenterID;
            }
        }

        [Fact]
        public void EachWebRequestHasItsOwnSession()
        {
            // The new domain copies this domain's setup, so it reads the same settings; it is
            // unloaded even if the assertion fails.
            AppDomain domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                WebRequests requests = (WebRequests)domain.CreateInstanceAndUnwrap(typeof(WebRequests).Assembly.FullName, typeof(WebRequests).FullName);
                Assert.Equal("first second -1 False 5", requests.Run());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void MemorySessionDefaultsAndAbandon()
        {
            SessionDispatcher session = new SessionDispatcher(new Hashtable());
            // A fresh session has center and client type -1, is not authenticated and is not
            // valid.
            Assert.Equal(-1, session.CenterID);
            Assert.Equal(-1, session.ClientType);
            Assert.False(session.AuthCompleted);
            Assert.False(session.IsValidSession(null));

            session.CenterID = 5;
            session.AuthCompleted = true;
            // With a center set, the session id is built from it; after authentication the session
            // counts as valid.
            Assert.Equal("Session of center: 5", session.SessionId);
            Assert.True(session.IsValidSession(null));

            session.Abandon();
            // Abandon puts the center back to -1 and the session stops being valid.
            Assert.Equal(-1, session.CenterID);
            Assert.False(session.IsValidSession(null));
        }
    }
}
