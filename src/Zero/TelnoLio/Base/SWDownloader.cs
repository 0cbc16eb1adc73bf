/*
 * Wraps SWSinDownloader with retries. A failed attempt (null stream) is retried after a 2-second
 * wait, up to three attempts, all on the calling thread; the callback gets the first stream or the
 * last failure.
 */
using System.IO;
using System.Threading;

namespace Zero.TelnoLio.Base{
    public class SWDownloader {
        private const int		_retryWaitTime = 2000;
        private string		    _url = null;
        /// <summary>
        /// Attempts left: 3 gives the first try plus two retries, since each failure decrements
        /// before checking.
        /// </summary>
        int	    			    _downloadTime = 3;
        private SWSinDownloader.StreamDownloaded _downloaded = null;
        
        public SWDownloader(string url, SWSinDownloader.StreamDownloaded downloaded){
            _url        = url;
            _downloaded = downloaded;
        }
        
        public void SetLogRecord(SWSinDownloader.LogRecord l){
            SWSinDownloader.logRecord = l;
        }
        
        public void Start() {
            SWSinDownloader.Start(_url,new SWSinDownloader.StreamDownloaded(OnSinDownloaded));
        }
        
        private void OnSinDownloaded(Stream content,DownloaderResponseHelper drHelper) {
            if (content!=null) {
                OPDownloaded(content,drHelper);
            }else{
                _downloadTime--;
                if (_downloadTime>0) {
                    Thread.Sleep(_retryWaitTime);
                    // Retries from inside the failed attempt's callback, so attempts nest on the
                    // call stack rather than loop.
                    SWSinDownloader.Start(_url,new SWSinDownloader.StreamDownloaded(OnSinDownloaded));
                }else{
                    OPDownloaded(null,drHelper);
                }
            }
        }
        
        private void OPDownloaded(Stream content,DownloaderResponseHelper drHelper){
            // Clearing the callback afterwards makes delivery one-shot.
            if (_downloaded!=null) {
                _downloaded.Invoke(content,drHelper);
                _url = null;
                _downloaded = null;
            }
        }
    }
}
