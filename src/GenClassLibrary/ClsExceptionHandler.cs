using System;
using System.Web;
using System.Globalization;
using System.IO;

namespace GenClassLibrary
{
    public class ExceptionHandler
    {
        public ExceptionHandler() { }



        /// <summary>
        /// This function writes the Error no and error message.
        /// </summary>
        /// <param name="errMessage">This is the Error String.</param>
        /// <param name="lineNo">This is the line number where error has originated.</param>
        public static void WriteException(string errMessage, string lineNo)
        {
            // Any failure while logging, including a missing HttpContext, is swallowed here, so
            // writing a log entry never throws to the caller.
            try
            {
                //check folder exists or not
                bool exists = System.IO.Directory.Exists(HttpContext.Current.Server.MapPath("/Error"));
                // The path starts with '/', so MapPath resolves it from the site root rather than
                // from the application root as '~' would.
                if (!exists)
                    System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("/Error"));

                //create file
                string path = HttpContext.Current.Server.MapPath("/Error/") + DateTime.Today.ToString("dd-MM-yyyy") + ".txt";

                if (!File.Exists(path))
                {
                    File.Create(path).Close(); File.Create(path).Dispose();
                }

                using (StreamWriter w = File.AppendText(path))
                {
                    w.WriteLine("\r\nLog Entry : ");
                    w.WriteLine("{0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    // The URL of the current request is recorded, so this needs an active request.
                    string err = "Error in " + HttpContext.Current.Request.Url.ToString() + "\r\nError Message : " + errMessage + "\r\nLine No : " + lineNo;
                    w.WriteLine(err);
                    w.WriteLine("_____________________");
                    w.Flush();
                    w.Close();
                    w.Dispose();
                }

            }
            catch (Exception ex)
            {
            }
        }


    }
}
