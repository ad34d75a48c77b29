/*
 * Posts one SMS to a web gateway as a form-encoded body carrying login, password, recipient and
 * text, and folds the outcome into one string: empty when the reply trims to OK in any letter
 * case, otherwise the reply body or the exception's message.
 */
using System;
using System.Net;
using System.IO;

namespace Cybeno.SMS.Service {
    static class CybenoGateway {
        public static string SendMessage(string sServiceURL, string sServiceMobile, string sServicePass, string sTo, string sMsg) {
            try {
                // Every value is percent-escaped, so the body is pure ASCII and postData.Length
                // equals the number of bytes the writer sends.
                string postData = "TM_ACTION=AUTHENTICATE" +
                                  "&TM_LOGIN=" + Uri.EscapeDataString(sServiceMobile ?? "") +
                                  "&TM_PASSWORD=" + Uri.EscapeDataString(sServicePass ?? "") +
                                  "&to=" + Uri.EscapeDataString(sTo ?? "") +
                                  "&message=" + Uri.EscapeDataString(sMsg ?? "");

                WebRequest req = WebRequest.Create(sServiceURL);
                req.Timeout = 10000;
                req.Method = "POST";
                req.ContentLength = postData.Length;
                req.ContentType = "application/x-www-form-urlencoded";
                StreamWriter sw = new StreamWriter(req.GetRequestStream());
                sw.Write(postData);
                sw.Close();

                WebResponse res = req.GetResponse();
                StreamReader sr = new StreamReader(res.GetResponseStream());
                string s = sr.ReadToEnd();
                sr.Close();

                if (s.Trim().ToUpper() == "OK") return "";
                return s;
            } catch (Exception excpt) {
                return excpt.Message;
            }
        }
    }
}
