// Stand-in for FileUpload.PostedFiles (.NET 4.5), which Mono's System.Web lacks: the files the request
// posted under this control's name, several when the browser sends several (multiple="multiple").
// A C# 14 extension property, so the pages' `FileUpload1.PostedFiles` lines bind to it unchanged.
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;

namespace ConvertApp
{
    public static class FileUploadPostedFiles
    {
        extension(FileUpload upload)
        {
            public IList<HttpPostedFile> PostedFiles
            {
                get
                {
                    List<HttpPostedFile> files = new List<HttpPostedFile>();
                    HttpFileCollection posted = HttpContext.Current.Request.Files;
                    for (int i = 0; i < posted.Count; i++)
                    {
                        if (posted.GetKey(i) == upload.UniqueID)
                        {
                            files.Add(posted[i]);
                        }
                    }
                    return files;
                }
            }
        }
    }
}
