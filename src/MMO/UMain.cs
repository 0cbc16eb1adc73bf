using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zero.Plugins.Base;
using Zero.Plugins.Common;
using Zero.Plugins.Utils;
using static Zero.Plugins.Utils.LogRespondData;
using Zero.TelnoLio.UI;
using Zero.TelnoLio.Base;
using Zero.Plugins.UpdateSys;
using Zero.TelnoLio.Game;
using Zero.TelnoLio.Manager;
using Zero.TelnoLio.Utils;
using UnityEngine.UI;
using Zero.Plugins.UI;

namespace MMO
{
    public class UMain : AppBase
    {
        #region VAR
        private const string KEEPME_NAME = "keepme";

        // 基础模块
        private BaseModule _baseModule = null;
        // Lua模块
        private LuaModule _luaModule = null;
        // 摄像机模块
        private CameraModule _cameraModule = null;
        // 精灵模块
        private DuckModule _duckModule = null;
        // 加载界面过渡背景
        private GameObject _canvasBG = null;
        #endregion

        #region API
        protected override void AwakeProc()
		{
			#if !CODE_PROFILE
			BaseLogger.currentLogLevels = LogLevel.INFO|LogLevel.WARNING|LogLevel.ERROR|LogLevel.GM|LogLevel.ERRPRC;
			#else
			BaseLogger.currentLogLevels = LogLevel.INFO|LogLevel.WARNING|LogLevel.ERROR|LogLevel.GM|LogLevel.ERRPRC|LogLevel.CODE_PROFILE;
			#endif
            // 确保横竖屏方向正确
            if(DriverConfig.urlList.gameReleaseVersion.StartsWith("X"))
            {
            }
            else
            {
                if(Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                    Screen.orientation = ScreenOrientation.LandscapeRight;
                else 
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
			// 加载TP系列工具
			GameTPHelper.InitTP(DriverConfig.urlList.versionCustomContent);
			// 取消除mainCamera外所有相机的Event监听，为np中间的背景加载确保没有事件监听相机
			Camera[] cameras = Camera.allCameras;
			foreach (var cam in cameras)
			{
				cam.eventMask = 0;
			}
			
			//管理器根节点
            GameObject keepme = new GameObject(KEEPME_NAME);
			UnityEngine.Object.DontDestroyOnLoad(keepme);
            UMainData.keepme = keepme;
			
			//自定义模块注册
            _baseModule = new BaseModule();
			_baseModule.Init();
            AddModule(_baseModule,true, false, false);

            ZLogger.Info("GameCamera Init");
            _cameraModule = new CameraModule();
            _cameraModule.Init();
            AddModule(_cameraModule, true, false, false);

            ZLogger.Info("Duck Init");
            _duckModule = new DuckModule();
            _duckModule.Init();
            AddModule(_duckModule, true, false,false);

            var umgCanvasObj = GameObject.Find("URoot/Canvas");
            if(umgCanvasObj != null)
            {
                _canvasBG = CommonBG.Instance.AddBG(umgCanvasObj.transform);
                var canvasScaler = umgCanvasObj.GetComponent<CanvasScaler>();
                _baseModule.SetCanvasScale(canvasScaler);
            }
            
            // 强制锁定画质参数
            LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
        }
        protected override void StartProc()
        {
            // 设置资源平台URL前缀
            ResManagerConfig.SetUrlPrefix(DriverConfig.urlList.updateUrl + ResManagerConfig.pathSlash);

            // 设备信息初始化
            ZLogger.Info("DeviceInfo Init");
            DeviceInfo.Init();

            // 此处这样做是为了解决这样执行时序问题：NativeProxy的初始化（NP_Root）- > （UI根 Init）- >  UICameraMgr UI根生成摄像机 -> NP.callback_CheckUpdateDownload 触发
            ZLogger.Info("NativeProxy Init");
            NativeProxy.Init(this.gameObject);
            string isDowningApk = NativeProxy.Instance.CommonCallNative("SdkManager.getIsDowningApk", "");
            // 通用Native回调，析出自操作类型
            NativeProxy.Instance.callback_CheckUpdateDownload(isDowningApk);

            // 屏幕设置
            ZLogger.Info("DevBaseConfig Set&Config");
            DevBaseConfig.SetScreenNeverSleep();
            if (DriverConfig.urlList.gameReleaseVersion.StartsWith("X"))
            {
            }
            else
            {
                DevBaseConfig.ApplyScreenRotationSettingState(true);
            }

            StartCoroutine(HandleGameStart());
        }
        protected override void OnApplicationFocusProc(bool focus)
        {
            if (_luaModule != null)
            {
                _luaModule.OnApplicationFocusProc(focus);
            }
        }
        protected override void OnApplicationPauseProc(bool pause)
        {
            if (_luaModule != null)
            {
                _luaModule.OnApplicationPauseProc(pause);
            }
        }
        protected override void Destroy()
        {
            base.Destroy();
            PostFXUtils.DestroyInstance();
            ShaderManager.Instance.Destroy();
        
            ZLogger.Release();
            DLCUpdaterVIP.simLogRespond = null;
        }
		#endregion

		#region TOOL
		/// <summary>
		/// 处理游戏加载表现
		/// </summary>
        IEnumerator HandleGameStart()
        {
            // 游戏标题栏支持文件
            BaseLogger.Info("GameTPHelper InitI18NContent");
            yield return StartCoroutine(GameTPHelper.InitI18NContent());

            // 初始化版本管理器
            yield return StartCoroutine(InitGameVersionMgr());

            // 处于下载安装包环节，不做任何更新，保障原子化更新
            while(DevBaseConfig.GetIsDowningApk())
                yield return true;

            // 设置在线最后一次下载dlc的id
            DLCUpdaterVIP.simLogRespond = new SimLogRespond(ApmSystem.Send);

            // 只有对于需要更新的才会执行更新
			if (DriverConfig.isCheckUpdate)
			{
                GameUpdater.simLogRespond = new SimLogRespond(ApmSystem.Send);
                yield return StartCoroutine(UpdateFontAndFirstLoadView());
                GameUpdater.simLogRespond = null;
            }

            string fontTPFilePath = GameTPHelper.GetTPMapPath(GameCommPaths.FontFileResPath);
            yield return StartCoroutine(UIResLoadMgr.Instance.IEPrepareFont(fontTPFilePath));
            // 开始LoadingView的prepare过程 Loading方式2
            yield return StartCoroutine(HandleGameLoadingViewShow());

            // 更新游戏资源
            if (DriverConfig.isCheckUpdate)
            {
                GameUpdater.simLogRespond = new SimLogRespond(ApmSystem.Send);
                yield return StartCoroutine(UpdateGameReses());
                GameUpdater.simLogRespond = null;
            }

            GameInitLoad();
        }

        /// <summary>
        /// 获取版本号对应的数值【用于判定最后一次加载内嵌包】
        /// </summary>
        int GetNumByVersion(string ver)
        {
            int versionNum = 0;
            try
            {// 主版本 为 最后一次强制更新的版本号
                var vernums = ver.Split('.');
                for (int index = 0; index < vernums.Length; index++)
                {
                    versionNum = versionNum * 100 + int.Parse(vernums[index]);
                }
            }
            catch(System.Exception e)
            {
                ZLogger.Error("GetNumByVersion 获取异常 message={0} ver={1}", e.Message,ver);
            }
            return versionNum;
        }

        IEnumerator InitExtraVersionMgr()
        {
            string localVersionContent = null;
            string serverVersionContent = null;
            string localExtraVerFilePath = string.Format("{0}/{1}", FileUtils.resRoot, GameCommPaths.ExtraVersionFilePath_local);
            if (FileUtils.IsFileExists(localExtraVerFilePath))
            {
                localVersionContent = FileUtils.ReadTxtFromFile(localExtraVerFilePath);
            }
            else
            {
                localVersionContent = "";
                FileUtils.CreateTxtFile(localExtraVerFilePath, localVersionContent);
            }

            var loadCoroutine = CoroutineHelper.Instance.StartCoroutine(SimpleLoader.Load(GameCommPaths.ExtraVersionFilePath, (obj) => {
                if (obj != null)
                {
                    serverVersionContent = SimpleLoader.GetText(obj);
                    if (serverVersionContent == null)
                        ZLogger.Error("ExtraVersion文件数据获取错误 ({0})", obj.GetType());
                }
            }, null, true));
            yield return loadCoroutine;
        }

        /// <summary>
        /// 获取游戏更新前后版本号列表
        /// </summary>
        IEnumerator InitGameVersionMgr()
        {
            string localVersionContent = null;
            string loadVersionContent = null;


            // 首先取本地版本
            string localGameVerFilePath = string.Concat(FileUtils.resRoot, "/", GameTPHelper.GetTPPath(GameCommPaths.GameVersionFilePath_local));
            GameVersionMgr.Instance.InitLocalGameVersionFilePath(localGameVerFilePath);
            if (FileUtils.IsFileExists(localGameVerFilePath))
            {
                localVersionContent = FileUtils.ReadTxtFromFile(localGameVerFilePath);
            }
            else
            {// 安装包无任何版本 首次安装 
                // 本地未找到，使用内置的游戏资源版本
                var versionPath = GameTPHelper.GetTPPath(GameCommPaths.GameVersionFilePath);
                SimpleLoader.OnLoadFinished onFirstInstallVersionLoadFinished = (obj) =>
                {
                    if (obj != null)
                    {
                        localVersionContent = SimpleLoader.GetText(obj);
                        if (localVersionContent != null)
                        {
                            //添加游戏版本资源文件内容
                            FileUtils.CreateTxtFile(localGameVerFilePath, localVersionContent);
                        }
                        else
                            ZLogger.Error("GameVersion文件数据获取错误 ({0})", obj.GetType());
                    }
                };

                yield return StartCoroutine(SimpleLoader.Load(versionPath, onFirstInstallVersionLoadFinished, null, false));
            }
            
            GameVersionMgr.Instance.InitLocalVersion(localVersionContent);

            // 加载服务端版本信息
            yield return CoroutineHelper.Instance.StartCoroutine(SimpleLoader.Load(GameTPHelper.GetTPPath(GameCommPaths.GameVersionFilePath), (obj) => {
                if (obj != null)
                {
                    loadVersionContent = SimpleLoader.GetText(obj);
                    if (loadVersionContent == null)
                        ZLogger.Error("GameVersion文件数据获取错误 ({0})", obj.GetType());
                }
            }, null, true));
            GameVersionMgr.Instance.InitLoadVersion(loadVersionContent);
            if(DLCUpdaterVIP.GetCurrentDLC() > DLCUpdaterVIP.GetMaxDLC()) //正式服进入增量的一个bug消除，从dlc推进版本修改
                GameVersionMgr.Instance.MarkConfig("dlcVersion", DLCUpdaterVIP.GetMaxDLC().ToString());
            // 加载 DLC 上次版本的【包】
            int dlcCurrent = DLCUpdaterVIP.GetCurrentDLC();
            if(dlcCurrent > 0)
            {
                string dlcPreGameVersionLoadedTxtPath = string.Format(GameTPHelper.GetTPPath(GameCommPaths.GameVersionPkgFilePath), dlcCurrent);
                yield return CoroutineHelper.Instance.StartCoroutine(SimpleLoader.Load(dlcPreGameVersionLoadedTxtPath, (obj) => {
                    if (obj != null)
                    {
                        loadVersionContent = SimpleLoader.GetText(obj);
                        if (loadVersionContent == null)
                            ZLogger.Error("GameVersion文件数据获取错误 ({0})", obj.GetType());
                    }
                },null,true)); // 真正进入DLC环节的时候才需要下载

                GameVersionMgr.Instance.InitLoadVersion(loadVersionContent);
            }
            
            GameVersionMgr.Instance.MarkLoadDone();
        }

        /// <summary>
        /// 开始游戏字体和进度loading资源更新
        /// </summary>
        IEnumerator UpdateFontAndFirstLoadView()
        {
            int count = 0;
            int needCount = 0;
            GameUpdater.DownloadUpdate fontUpdateThunk = null;
            GameUpdater.DownloadUpdate loadViewUpdateThunk = null;
            string fontTPFilePath = GameTPHelper.GetTPMapPath(GameCommPaths.FontFilePath);
            if (GameVersionMgr.Instance.IsNeedToUpdate(fontTPFilePath))
            {
                needCount++;
                fontUpdateThunk = GameUpdater.UpdateFile(fontTPFilePath, obj => {
                    count++;
                });
            }

            string loadViewTPFilePath = GameTPHelper.GetTPMapPath(GameCommPaths.FirstLoadViewFilePath);
            if (GameVersionMgr.Instance.IsNeedToUpdate(loadViewTPFilePath))
            {
                needCount++;
                loadViewUpdateThunk = GameUpdater.UpdateFile(loadViewTPFilePath, obj => {
                    count++;
                });
            }

            while(count < needCount)
            {
                if (fontUpdateThunk != null)
                    fontUpdateThunk();
                if (loadViewUpdateThunk != null)
                    loadViewUpdateThunk();

                yield return null;
            }
            
            yield return true;
        }

        /// <summary>
        /// 开始处理游戏加载界面展示
        /// </summary>
        IEnumerator HandleGameLoadingViewShow()
        {
            GameLoadingView.Instance.Init();

            return UIResLoadMgr.Instance.IEPrepareLoadView(GameTPHelper.GetTPMapPath(GameCommPaths.FirstLoadViewFileResPath),()=>
            {// 切换过程环节中的回调
                CommonBG.Instance.DestroyBG(_canvasBG);
            });
        }

        /// <summary>
        /// 游戏资源的更新
        /// </summary>
        IEnumerator UpdateGameReses()
        {
            int pkgTotalSize = 0, pkgDownloadedSize = 0;
            // 把需要下载的包资源收集起来 ============================
            // 一旦需要下载包，检查的包只会有一个  [DLC切片的一个重要环节]
            List<GameUpdatePkgVerEntry> filePathPkgs;
            int filePathPkgsLen;
            GameVersionMgr.Instance.CollectUpdatePkgs(out filePathPkgs,out filePathPkgsLen, out pkgTotalSize);
            pkgDownloadedSize = pkgTotalSize - filePathPkgsLen;

            string updateTips = "";
            // 资源加载进度的计算组成
            float pkgUpdateProgPercent = 0f;
            float singleFilesUpdateProgPercent = 0f;
            if (filePathPkgsLen > 0)
            {
                pkgUpdateProgPercent = 0.8f;
                singleFilesUpdateProgPercent = 0.2f;
            }
            else 
            {
                pkgUpdateProgPercent = 0.0f;
                singleFilesUpdateProgPercent = 1.0f;
            }

            // 静默升级配置
            string silenceState = GameVersionMgr.Instance.GetLoadConfigValue("slience");

            float pkgUpdatedProg = pkgTotalSize > 0 ? (float)pkgDownloadedSize / pkgTotalSize : 0,
                    singleFilesUpdatedProg = 0, updatedByteSize; 
            System.Action onUpdateProgress = () =>
            {
                float updatedTotalProg = pkgUpdatedProg * pkgUpdateProgPercent + singleFilesUpdatedProg * singleFilesUpdateProgPercent;
                if(silenceState == null)
                    GameLoadingView.Instance.SetProgress(updatedTotalProg,string.Format("{0} {1:F0}%", updateTips, updatedTotalProg * 100));
                else
                    GameLoadingView.Instance.SetProgress(updatedTotalProg, string.Format("{0:F0}%", updatedTotalProg * 100));
            };

            // 进行下载更新安装包  =======================
            int i = 0;
            for (; i < filePathPkgs.Count; ++i)
            {
                GameUpdatePkgVerEntry pkgEntry = filePathPkgs[i];
                // 其实目前来讲，每次只会触发一个更新
                // Prepare 到了 ： DownloadPkgAndUpdate
                // 传入回调函数： 1. 下载完一个包解压完成，2. 包下载过程中的进度 3. 解压过程中的进度
                // 预留出来 下载阶段和解压阶段 合并起来的进度条空间 【静默升级的进度也需要，后续监听】
                float curPkgProg = pkgUpdatedProg;
                yield return StartCoroutine(
                    GameUpdater.DownloadPkgAndUpdate(pkgEntry.filePath, (pkgFilePath) =>
                        {
                            updateTips = string.Format("{0} / {1}KB", Mathf.Floor(pkgDownloadedSize / 1024), Mathf.Ceil(pkgTotalSize / 1024));
                            pkgUpdatedProg = curPkgProg + (float)pkgEntry.byteSize / pkgTotalSize;
                            onUpdateProgress();
                        }, null, (totalProg, downloadProg) =>
                        {
                            // 下载大小相当于 = 位置的大小 + 正在更新文件的 下载进度
                            updateTips = string.Format("{0} / {1}KB", Mathf.Floor((pkgDownloadedSize + pkgEntry.byteSize * downloadProg) / 1024) , Mathf.Ceil(pkgTotalSize / 1024));
                            // 整个的下载大小 = 上次遗留下的位置 + 本次来的下载 【解压过程中的进度】
                            pkgUpdatedProg = curPkgProg + (float)pkgEntry.byteSize / pkgTotalSize * totalProg;
                            onUpdateProgress();
                        }
                        )
                    );
            }

            // 进行单文件资源逐个（断点续传）的更新 =============
            int updateTotalByteSize = 0;
            List<GameResVerEntry> filePathList = null;
            // 集合所有需要更新的资源
            GameVersionMgr.Instance.CollectNeedToUpdateGameReses(out filePathList,out updateTotalByteSize,0, DLCUpdaterVIP.GetCurrentDLC() == DLCUpdaterVIP.GetMaxDLC());  // dlc == 0 表示不需要判定条件
            bool showTip = updateTotalByteSize > 5 * 1024 * 1024;
            // 一次下载一个文件
            updatedByteSize = 0;
            int filePathListLen = filePathList.Count;

            // 当前下载资源都下载完成了 =========================
            bool loading = true;

            if(filePathListLen > 0)
            {
                //闭包中的财富
                GameUpdater.DownloadUpdate nowLoader = null;
                int index = 0;
                BaseNativeProxy.showConfirmCallback onUpdateResEntryFile = null;
                onUpdateResEntryFile = () =>
                {
                    nowLoader = GameUpdater.UpdateFile(filePathList[index].filePath, (result) =>
                    {
                        if(result == (int)LoadNetResultType.LOADRESULT_SUCCEED)
                        {
                            updatedByteSize += filePathList[index].byteSize;
                            singleFilesUpdatedProg = updatedByteSize / updateTotalByteSize;

                            if(showTip)
                                updateTips = string.Format("{0} / {1}KB", Mathf.Floor(updatedByteSize / 1024), Mathf.Ceil(updateTotalByteSize / 1024), updatedByteSize * 100 / updateTotalByteSize);
                            else
                                updateTips = GameTPHelper.I18NGetContent("UpdateTips<5M");

                            onUpdateProgress();

                            index++;
                            //加载完毕一个资源，开始加载下一个资源
                            if (index < filePathListLen)
                            {
                                if(DevBaseConfig.GetIsDowningApk() == false) 
                                    onUpdateResEntryFile();
                                else
                                {
                                    BaseLogger.Info("下载终止 - nowLoader=null");
                                    nowLoader = null;
                                }
                            }
                            else
                                loading = false;
                        }
                        else
                        {
                            NativeProxy.Instance.showConfirm(GameTPHelper.I18NGetContent("Prompt"),
                                                            string.Format("{0}({1})",GameTPHelper.I18NGetContent("UpdateFailedInfo2"),result),
                                                            GameTPHelper.I18NGetContent("Retry"),
                                                            GameTPHelper.I18NGetContent("Exit"),
                                                            onUpdateResEntryFile,
                                                            NativeProxy.Instance.exit);
                        }
                    });

                };

                //=============================
                onUpdateResEntryFile();
                while (loading)
                {
                    if (nowLoader != null)
                    {
                        GameUpdater.DownloadUpdate loader = nowLoader;
                        float realWaitUpdate = loader();
                        // 本次调用中文件已完成并已计入 updatedByteSize
                        if (loader != nowLoader || !loading) realWaitUpdate = 0;
                        singleFilesUpdatedProg = (updatedByteSize + realWaitUpdate) / updateTotalByteSize;

                        if(showTip)
                            updateTips = string.Format("{0} / {1}KB", Mathf.Floor((updatedByteSize + realWaitUpdate) / 1024), Mathf.Ceil(updateTotalByteSize / 1024), (updatedByteSize + realWaitUpdate) * 100 / updateTotalByteSize);
                        else
                            updateTips = GameTPHelper.I18NGetContent("UpdateTips<5M");

                        onUpdateProgress();
                    }
                    else
                    {
                        if(DevBaseConfig.GetIsDowningApk() == false) //  结束协成导致的永久卡死
                            onUpdateResEntryFile();
                    }

                    yield return null;
                }            
            }

            singleFilesUpdatedProg = 1;
            updateTips = GameTPHelper.I18NGetContent("UpdateTips");
            onUpdateProgress();

            GameVersionMgr.Instance.UpdateMajorVersion();
            // 标记更新到最新的DLC
            GameVersionMgr.Instance.MarkLoadDone();            
            yield return true;
        }

        void GameInitLoad()
        {
            #region 加载进度条测试
            // 游戏进度条首次展现

            GameLoadingView.Instance.SetNotice(GameTPHelper.I18NGetContent("GameNotice"));
            GameLoadingView.Instance.SetTaskProgresses(new GameLoadingTaskType[]{GameLoadingTaskType.ResDepFile,
                                                                                    GameLoadingTaskType.ShaderList,
                                                                                    GameLoadingTaskType.GameCritRes,
                                                                                    GameLoadingTaskType.GameInit},
                                                        new float[] {0.1f,0.1f,0.6f,0.2f});
            GameLoadingView.Instance.SetShowNoticeState(true);

            #endregion

            #region 临时
            object localVersion = null;
            if (DriverConfig.isCheckUpdate)
            {
                localVersion = DriverVersionMgr.Instance.GetLocalSvnVersion(GameTPHelper.GetTPPath(GameCommPaths.GameVersionFilePath));
                DriverVersionMgr.Release();
            }
            if (localVersion == null)
            {
                localVersion = string.Format("{0}", "0");
            }

			string gameVersion = NativeProxy.Instance.CommonCallNative("UtilsManager.getVersionName", "");

			if (gameVersion.CompareTo("") == 0) {
				gameVersion = "9.0.0";
			}

            gameVersion += "." + localVersion;
            ZLogger.Warning("游戏版本号 {0}", gameVersion);
            ApmSystem.gameVersion = gameVersion;
            GameDefine.GAME_VERSION = gameVersion;
            GameLoadingView.Instance.SetVersion(gameVersion);
            #endregion

            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.ResDepFile,0f);

            ZLogger.Info("Begin Load DepFile");
            LoadResDepFile();
        }

        void LoadResDepFile()
        {
            string resDepPath = GameTPHelper.GetTPPath(GameCommPaths.ABDepListFileResPath);
            ResManager.Instance.SimLoadRes(resDepPath, OnResDepFileLoaded);

        }
        void OnResDepFileLoaded(UnityEngine.Object asset)
        {
            if (asset != null)
            {
                TextAsset ta = asset as TextAsset;
                if (ta != null)
                {
                    object obj = SerializerUtils.BinaryDeserialize(ta.bytes);
                    ResManager.Instance.resDepender.SetDependInfo(obj as Dictionary<string, List<string>>);
                }
                else
                {
                    ZLogger.Error("资源依赖文件数据获取错误 ({0})", asset.GetType());
                }
            }


            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.ResDepFile,1f);
            //修改shader更新列表载入进度条的位置
            // 开始加载asset bundle的时候  (Shader 算是最要紧的ab)
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.ShaderList, 0);
            //加载shader预制
            ZLogger.Info("Begin Load Shader");
            ShaderManager.Instance.Init(OnShaderLoaded);

        }
        void OnShaderLoaded()
        {
            //修改shader更新列表载入进度条的位置
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.ShaderList, 1);
            // 进度条开始 加载 Atlas
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameCritRes, 0);

            ZLogger.Info("Begin Load Atlas");
            LoadAtlas();
        }

        int _atlasTotalCount = 0;
        int _atlasCount = 0;

        void LoadAtlas()
        {
            string[] atlasPrefixs = new[] { "Global_Common", "Global_Main" };
            string[] iconAtlasPrefixs = new[] { "Icon_PreSprite" };

            _atlasTotalCount = atlasPrefixs.Length + iconAtlasPrefixs.Length;
            _atlasCount = 0;

            USpriteMgr.Instance.SetAtlasBasePath("Zero/UI/Atlas/");
            USpriteMgr.Instance.PrepareAtlas(atlasPrefixs, iconAtlasPrefixs, OnAtlasLoaded,OnSingleAtlasLoaded);
        }
        
        void OnSingleAtlasLoaded()
        {
            _atlasCount += 1;
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameCritRes, (float)_atlasCount / _atlasTotalCount * 0.6f);
        }

        void OnAtlasLoaded()
        {
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameCritRes,0.6f);

            ZLogger.Info("Begin Load PB");
            //加载PB协议
            PBFileManager.Instance.Init(OnPBLoadHandler);
        }
        void OnPBLoadHandler(bool result, object param)
        {
            //更新进度
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameCritRes,  0.7f);
        
            ZLogger.Info("Begin Load Lua");
            //在这里加载好了PB，还需要加载lua文件。   加载是luajit之后的bytes
            LuaFileManager.Instance.Init(OnLuaLoadHandler);
        }
        void OnLuaLoadHandler(bool result, object param)
        {
            //更新进度
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameCritRes,  1);
            //修改人物信息更新列表的位置
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameInit, 0);

            ZLogger.Info("Begin GameBaseInit");
            GameBaseInit();
        }
        //资源加载完成，Lua代码开始启动
        void GameBaseInit()
        {
            //luaModule初始化    自动加载  绑定工作
            //加载完成后，添加模块的Invoke会执行
            //在这个Update后加载lua   毕竟lua初始化过程没必要Update
            ZLogger.Info("luaModule Init");
            _luaModule = new LuaModule();
            _luaModule.Init();
            //在这里开始调用lua的 Awake和Start
            AddModule(_luaModule, true, true, true);

            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameInit, 0.9f);

            ResManager.Instance.Clearup();
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameInit, 0.95f);

            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameInit, 0.98f);

            //不放在ConfigLoader，会有更新资源时影响计算配置的正确性问题
            ZLogger.Info("DeviceInfo Update");
            DevProperty.UpdateDeviceInfo();
            EventDispatcher.TriggerEvent<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, GameLoadingTaskType.GameInit, 0.99f);

            GameLoadingView.Instance.SetActive(true, false);

            // 开始游戏启动
            _luaModule.StartGame();
        }

        #endregion
    }
}
