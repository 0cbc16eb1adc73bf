/*
 * Downloads one file on a worker thread, writes it to a ".dl" file next to the target, checks it
 * against an expected MD5 and then moves it into place. Start spawns the worker, which runs
 * SWDownloader synchronously and receives the open response stream in ThreadOnDownloaded.
 * ThreadSaveContent copies that stream in 8 KB chunks, obeying a shared pause/abort flag and a
 * speed-limit sleep. The worker never calls FileSaved itself: it queues ThreadResData under a
 * lock, and the owner must poll Update, which handles one result per call on the polling thread.
 * FileSaved fires at most once per Start, after the worker has been stopped.
 */
using System.IO;
using System;
using System.Threading;
using System.Collections.Generic;
using Zero.Plugins.Base;
using Zero.Plugins.Utils;

namespace Zero.TelnoLio.Base{
    public class SWDownloadFile {
        /// <summary>
        /// Result codes handed to FileSaved; zero is success and failures are negative.
        /// </summary>
        public const int	SWDF_SUCCESS              =   0;
        public const int	SWDF_ERROR_DOWNLOADFAILED = - 1;
        public const int	SWDF_ERROR_MD5FAILED      = - 2;
        public const int	SWDF_ERROR_SAVEFAILED     = - 3;
        public const int	SWDF_ERROR_EXCEPTION      = - 4;
        public const int	SWDF_RUNNING              =  10;
        
        /// <summary>
        /// Chunk size in KB; SetSpeedLimit also uses it to turn a KB/s limit into a sleep after
        /// each chunk.
        /// </summary>
        static int			_buffKSize = 8;
        static int			_buffSize = _buffKSize * 1024;
        /// <summary>
        /// One read buffer shared by every instance; ThreadSaveContent locks it for each
        /// read-and-write, so concurrent downloads take turns chunk by chunk.
        /// </summary>
        static byte[]		_buff = new byte[_buffSize];
        /// <summary>
        /// Internal codes queued only by the worker; Update handles the first three by logging,
        /// without invoking FileSaved.
        /// </summary>
        const int			SWDF_THREAD_BEGINCHECK_ERROR	 = 1;
        const int			SWDF_ABORT						 = 2;
        const int			SWDF_THREAD_DOWNLOADFAILED_ERROR = 3;
        const int			SWDF_THREAD_DOWNLOAD_PROGRESS    = 4;
        const string		TMP_DOWNLOAD_SUFFIX               = ".dl";
        /// <summary>
        /// Milliseconds the paused worker sleeps between checks of the control flag.
        /// </summary>
        const int			THREAD_SLEEPTIME                 = 4;
        /// <summary>
        /// Milliseconds EndSWThread waits for the worker to exit before aborting it.
        /// </summary>
        const int			THREAD_TIMEOUT                   = 2000;
        /// <summary>
        /// Values of _swThreadControlVal (run, pause, abort); the save loop reads it before every
        /// chunk.
        /// </summary>
        const int			_SWT_DEFAULT		                  = 0;
        const int			_SWT_PAUSE		                  = 1;
        const int        	_SWT_ABORT		                  = 2;
        
        public	delegate void FileSaved(int res,string downloaderResponseInfo);
        
        string				_url			= null;
        string 				_fileMD5		= null;
        string		    	_filePath		= null;
        string    			_tmpFilePath	= null;
        Thread				_swThread		= null;
        SWDownloader    	_swDownloader	= null;
        Mutex			    _mutex			= null;
        int					_swThreadControlVal	   = 0;
        /// <summary>
        /// Sleep in ms after each chunk, set by SetSpeedLimit; 0 means unlimited.
        /// </summary>
        int					_swThreadLSSleepTime	= 0;
        /// <summary>
        /// Carries results from the worker to Update; enqueue and dequeue both lock the queue
        /// itself.
        /// </summary>
        Queue<ThreadResData>	_threadRess			= new Queue<ThreadResData>();
        /// <summary>
        /// Bytes written so far, updated only by the worker and reset by Start.
        /// </summary>
        int					_threadDownloadSize	= 0;
        FileSaved			_saved				= null;
        
        public SWDownloadFile(string url,string fileMD5,string filePath) {
            _url		       = url;
            _fileMD5	       = fileMD5;
            _filePath	       = filePath;
            // Partial data goes to the target path plus ".dl", so the target is replaced only once
            // a verified copy exists.
            _tmpFilePath	   = _filePath + TMP_DOWNLOAD_SUFFIX;
            _swThreadLSSleepTime  = 0;
        }
        
        /// <summary>
        /// Resets the flag and byte count, then starts the worker; the blocking HTTP request, the
        /// retries and the file writing all run on that thread.
        /// </summary>
        public void Start(FileSaved saved) {
            _saved		       = saved;
            _swThreadControlVal	= _SWT_DEFAULT;
            _threadDownloadSize	= 0;
            _swThread           = new Thread(ThreadSWDownload);
            _swThread.Start();
        }
        
        /// <summary>
        /// Handles at most one queued result per call and returns the byte count either way. Final
        /// codes go through OPFileSaved, which stops the worker and fires FileSaved; an
        /// unrecognised code is reported as SWDF_ERROR_EXCEPTION.
        /// </summary>
        public int Update() {
            // Unlocked fast path for the usual no-result case; the count is checked again under
            // the lock before dequeuing.
            if (_threadRess.Count==0)
                return _threadDownloadSize;
            lock (_threadRess) {
                if (_threadRess.Count>0) {
                    ThreadResData resData = _threadRess.Dequeue();
                    switch (resData.res){
                        case SWDF_SUCCESS:{
                            OPFileSaved(SWDF_SUCCESS,resData.drInfo);
                            break;
                        }
                        case SWDF_ERROR_SAVEFAILED:
                        case SWDF_ERROR_MD5FAILED:
                        case SWDF_ERROR_DOWNLOADFAILED:{
                            ZLogger.Error(resData.msg);    
                            OPFileSaved(resData.res,resData.drInfo);
                            break;
                        }
                        // Log lines forwarded from SWSinDownloader arrive with these codes; they
                        // come before the real result, so they must not end the download.
                        case SWDF_THREAD_BEGINCHECK_ERROR:
                        case SWDF_THREAD_DOWNLOADFAILED_ERROR:{
                            ZLogger.Error(resData.msg);
                            break;
                        }
                        // Queued when the worker sees the abort flag set by EndSWThread; by then
                        // the callback has already fired or been dropped, so this is only logged.
                        case SWDF_ABORT:{
                            ZLogger.Info("[SWDownloadFile] abort download({0})",_filePath);
                            break;    
                        }
                        default:{
                            ZLogger.Error("[SWDownloadFile] unknow thread res({0})({1})",resData.res,resData.msg);
                            OPFileSaved(SWDF_ERROR_EXCEPTION,resData.drInfo);
                            break;
                        }
                    }
                }
            }
            return			_threadDownloadSize;
        }
        
        public int GetDownloadSize() {
            return _threadDownloadSize;
        }
        
        /// <summary>
        /// Pausing only stops reading between chunks; the HTTP response stays open while the worker
        /// sleeps.
        /// </summary>
        public void SetPauseState(bool res) {
            if (res) _swThreadControlVal	= _SWT_PAUSE;
            else	 _swThreadControlVal	= _SWT_DEFAULT;
        }
        
        /// <summary>
        /// Treats speed as KB per second: each 8 KB chunk is followed by a sleep of 8000/speed ms.
        /// For example, speed 16 gives 500 ms, about 16 KB/s if read time is ignored.
        /// </summary>
        public void SetSpeedLimit(float speed) {
            if (speed <= 0.0f) {
                _swThreadLSSleepTime = 0;
                return;
            }
            _swThreadLSSleepTime = (int)((1000d * _buffKSize) / speed);
        }
        
        /// <summary>
        /// Stops the worker first and then drops the callback, so FileSaved is not invoked after
        /// cancelling.
        /// </summary>
        public void Cancel() {
            EndSWThread();
            _saved		        = null;
        }
        
        /// <summary>
        /// Stops the worker and reports SWDF_ERROR_EXCEPTION, unless FileSaved has already fired.
        /// </summary>
        public void Destroy() {
            OPFileSaved(SWDF_ERROR_EXCEPTION,"");
        }
        
        /// <summary>
        /// Clears _saved after the call, even when the callback throws, so each Start yields at
        /// most one notification.
        /// </summary>
        void OPFileSaved(int res,string drInfo) {
            EndSWThread();
            if (_saved!=null) {
                try {
                    _saved(res,drInfo);
                } catch (Exception ex) {
                    ZLogger.Error("[SWDownloadFile] op FileSaved error({0})({1})",ex.Message,_url);
                }
                _saved = null;
            }
        }
        
        /// <summary>
        /// Runs on the worker thread. SWDownloader.Start blocks here through every retry, and
        /// ThreadOnDownloaded is called on this same thread while the response stream is open.
        /// </summary>
        void ThreadSWDownload() {
            _swDownloader  = new SWDownloader(_url,ThreadOnDownloaded);
            // The hook is stored in a static field of SWSinDownloader, so every download in the
            // process shares it.
            _swDownloader.SetLogRecord(ThreadLogRecord);
            _swDownloader.Start();
        }
        
        /// <summary>
        /// Must finish reading content before returning, because SWSinDownloader closes the stream
        /// right after this callback; a null stream means every attempt failed.
        /// </summary>
        void ThreadOnDownloaded(Stream content,DownloaderResponseHelper drHelper) {
            if (content!=null) {
                ThreadAddResData(ThreadSaveContent(_filePath,_tmpFilePath,_fileMD5,content,drHelper));
            } else {
                ThreadAddResData(SWDF_ERROR_DOWNLOADFAILED,"[SWDownloadFile] inner downloaed failed",drHelper.Info());    
            }
        }
        
        /// <summary>
        /// Returns the result instead of queueing it, so each exit path gives exactly one result;
        /// header info is attached only where a response existed.
        /// </summary>
        ThreadResData ThreadSaveContent(string filePath,string tmpFilePath,string fileMD5,Stream content,DownloaderResponseHelper drHelper) {
            FileUtils.MakeSureDirExists(FileUtils.GetFileDir(tmpFilePath));
            try {
                // If a stale partial file cannot be removed, the save fails before anything is
                // read.
                if (File.Exists(tmpFilePath))File.Delete(tmpFilePath);
            } catch (Exception ex) {
                string msg = BaseLogger.LoggerStringFormat("[SWDownloadFile] CheckFile error({0})({1})",ex.Message,tmpFilePath);
                return new ThreadResData(SWDF_ERROR_SAVEFAILED,msg,"");
            }
            ThreadResData resData = null;
            FileStream fs = null;
            try {
                FileInfo   fInfo = new FileInfo(tmpFilePath);
                fs	 = fInfo.Create();
                while (true) {
                    if (_swThreadControlVal==_SWT_DEFAULT) {
                        int readLen = 0;
                        // Read and write happen together under the shared buffer's lock. The byte
                        // count and the throttling sleep come after the lock is released, so a
                        // throttled download does not hold up others.
                        lock(_buff) {
                            readLen	= content.Read(_buff,0,_buffSize);
                            if (readLen>0) {
                                fs.Write(_buff,0,readLen);
                                fs.Flush();
                            }
    					}
                        if (readLen>0) {
                            _threadDownloadSize += readLen;
                            if (_swThreadLSSleepTime>0) {
                                Thread.Sleep(_swThreadLSSleepTime);
                            }
                        }else{
                        	fs.Seek(0,SeekOrigin.Begin);
                            bool isVer = MD5Hash.Verify(fs,fileMD5);
                            fs.Close();fs = null;
                            if (isVer) {
                               // An existing target is deleted first because File.Move fails when
                               // the destination exists.
                               if (File.Exists(filePath))File.Delete(filePath);
                                File.Move(tmpFilePath,filePath);
                                resData = new ThreadResData(SWDF_SUCCESS,"","");
                            }else{
                                FileUtils.DeleteFile(tmpFilePath);
                                string msg = BaseLogger.LoggerStringFormat("[SWDownloadFile] MD5 error({0})",tmpFilePath);
                                resData = new ThreadResData(SWDF_ERROR_MD5FAILED,msg,drHelper.Info());
                            }
                            break;
                        }
                    } else if (_swThreadControlVal == _SWT_PAUSE) {
                        Thread.Sleep(THREAD_SLEEPTIME);
                    }else{
                        fs.Close();fs = null;
                        FileUtils.DeleteFile(tmpFilePath);
                        resData	= new ThreadResData(SWDF_ABORT,"","");
                        break;
                    }
                }
            } catch (Exception ex) {
                // Any failure from Read, the MD5 check or the move lands here; the file is closed,
                // the partial copy deleted and SWDF_ERROR_SAVEFAILED returned.
                if (fs!=null) {
                    try { fs.Close(); } catch (Exception) { }
                    fs = null;
                }
                FileUtils.DeleteFile(tmpFilePath);
                string msg = BaseLogger.LoggerStringFormat("[SWDownloadFile] SaveContent error({0})({1})",ex.Message,filePath);
                resData = new ThreadResData(SWDF_ERROR_SAVEFAILED,msg,drHelper.Info());
            }
            return resData;
        }
        
        void ThreadOPFileSaved(int res,string drInfo) {
            if (_saved!=null) {
                try {
                    _saved(res,drInfo);
                } catch (Exception ex) {
                    ZLogger.Error("[SWDownloadFile] op FileSaved error({0})({1})",ex.Message,_url);
                }
                _saved = null;
            }
        }
        
        void ThreadReleaseMutex() {
            if (_mutex!=null) {
                MutexHandle.MuteRelease(_mutex);
                _mutex = null;
            }
        }
        
        /// <summary>
        /// Sets the abort flag, which the save loop checks only between chunks, then waits up to
        /// THREAD_TIMEOUT ms before calling Thread.Abort. A worker blocked in the HTTP request or
        /// in Read does not see the flag until that call returns.
        /// </summary>
        void EndSWThread() {
            if (_swThread!=null) {
                _swThreadControlVal = _SWT_ABORT;
                try {
                    if (_swThread.Join(THREAD_TIMEOUT))
                    {
                        
                    }else{
                        _swThread.Abort();
                    }
                } catch (Exception ex) {
                    ZLogger.Error("[SWDownloadFile] EndSWThread error({0})({1}",ex.Message,_filePath);
                }
                // Cleared so later Cancel, Destroy or completion calls skip the shutdown.
                _swThread = null;
            }
        }
        
        /// <summary>
        /// Called on the worker thread; the lock pairs with the dequeue in Update.
        /// </summary>
        void ThreadAddResData(ThreadResData resData) {
            lock (_threadRess) {
                _threadRess.Enqueue(resData);
            }
        }
        
        void ThreadAddResData(int res,string msg = "",string drInfo = "") {
            lock (_threadRess) {
                _threadRess.Enqueue(new ThreadResData(res,msg,drInfo));
            }
        }
        
        /// <summary>
        /// Every message from SWSinDownloader, including callback errors, is queued under a
        /// log-only code.
        /// </summary>
        void ThreadLogRecord(string msg) {
            ThreadAddResData(SWDF_THREAD_DOWNLOADFAILED_ERROR,msg);
        }
        
        /// <summary>
        /// One queued worker result: a code, a log message and the response header text passed to
        /// FileSaved.
        /// </summary>
        class ThreadResData {
            public int		res;
            public string	msg;
            public string   drInfo;
            public ThreadResData(int r,string m,string dr) {
                res		= r;
                msg		= m;
                drInfo	= dr;
            }
        }
    }
}
