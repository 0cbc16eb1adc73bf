/*
 * Performs one blocking HTTP GET and hands the open response stream, or null on any failure, to a
 * callback along with a helper that formats the response headers. Failures also send a message
 * through the static logRecord hook before the callback runs. The stream and response are closed
 * as soon as the callback returns, so the callback must read everything it needs during the call.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Zero.Plugins.Base;

namespace Zero.TelnoLio.Base{
    /// <summary>
    /// Keeps the response only for formatting and never closes it; Dispose clears only this copy of
    /// the struct.
    /// </summary>
    public struct DownloaderResponseHelper {
        HttpWebResponse _response;
        public DownloaderResponseHelper(HttpWebResponse r){
            _response = r;
        }
        
        public void Dispose(){
            _response = null;
        }
        
        /// <summary>
        /// Builds "name:value, " for each header and then "Status:" with the status code, e.g.
        /// "Content-Length:10, Status:OK". Returns an empty string when there is no response or no
        /// header collection.
        /// </summary>
        public string Info() {
            string res = "";
            if (_response!=null) {
                if (_response.Headers!=null) {
                    try {                            
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0 ; i < _response.Headers.Count ; ++i) {
                            sb.Append(_response.Headers.Keys[i] + ":" + _response.Headers[i]);
                            sb.Append(", ");
                        }
                        sb.Append("Status:"+_response.StatusCode.ToString());
                        res = sb.ToString();
                    } catch (Exception ex) {
                        res = BaseLogger.LoggerStringFormat("[SWSinDownloader] Headers op error ({0})",ex.Message);
                    }
                }
            }
            return res;
        }
    }
    
    public static class SWSinDownloader {
        public delegate void StreamDownloaded(Stream content,DownloaderResponseHelper drHelper);
        
        public delegate void LogRecord(string msg);
        
        /// <summary>
        /// Shared by every caller in the process; the last assignment wins.
        /// </summary>
        public static LogRecord  logRecord = null;
        
        public static void Start(string url, StreamDownloaded downloaded){
            HttpWebRequest  request;
            HttpWebResponse response;
            Stream			responseStream;
            string 			logMsg;
            try {
                request		    = (HttpWebRequest)HttpWebRequest.Create (url);
                // Milliseconds allowed for obtaining the response.
                request.Timeout = 30000;
                response	    = request.GetResponse() as HttpWebResponse;
                if (response!=null) {
                    responseStream = response.GetResponseStream();
                    // The callback runs while the stream is open; stream and response are closed
                    // only after it returns.
                    OPDownloaded(downloaded,responseStream,new DownloaderResponseHelper(response),url,"");
                    responseStream.Close();
                    response.Close();
                    response = null;
                } else {
                    logMsg = BaseLogger.LoggerStringFormat("[SWSinDownloader] httpwebresponse is null ({0})",url);    
                    OPDownloaded(downloaded,null,new DownloaderResponseHelper(null),url,logMsg);
                }
                request.Abort();
                request = null;
            } catch (Exception ex) {
                // An error status still brings a response; closing it frees its connection for the retry.
                WebException webEx = ex as WebException;
                // Any failure, including an error status, ends with a null stream passed to the
                // callback.
                if (webEx != null && webEx.Response != null) webEx.Response.Close();
                logMsg  = BaseLogger.LoggerStringFormat("[SWSinDownloader] op StartDownload error({0})({1})",ex.Message,url);
                OPDownloaded(downloaded,null,new DownloaderResponseHelper(null),url,logMsg);
            }
        }
        
        /// <summary>
        /// Exceptions from the hook are swallowed so that logging cannot break a download.
        /// </summary>
        public static void OPLogRecord(string msg){
            if (logRecord!=null) {
                try {
                    logRecord(msg);
                } catch (Exception ){
                    
                }
            }
        }
        
        /// <summary>
        /// Logs msg before invoking the callback, so listeners see the log entry ahead of the
        /// result. An exception thrown by the callback is caught and logged here, so it never
        /// reaches Start's catch block.
        /// </summary>
        private static void OPDownloaded(StreamDownloaded downloaded,Stream content,DownloaderResponseHelper drHelper,string url,string msg) {
            if (!string.IsNullOrEmpty(msg)) {
                OPLogRecord(msg);
            }
            if (downloaded!=null) {
                try {
                    downloaded(content,drHelper);
                } catch (Exception ex) {
                    msg = BaseLogger.LoggerStringFormat("[SWSinDownloader] op downloaed error({0})({1})",ex.Message,url);
                    OPLogRecord(msg);
                }
            }
        }
    }
}
