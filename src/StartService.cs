/*
 * Reads the app settings once into static fields. OnStart then launches the Pensees and MegVii
 * websocket listeners on their own threads, plus five recurring timers. Two timers probe each
 * listener every 120 seconds and restart it after repeated failed probes. The others back up logs
 * each minute, update device time every three minutes, and process attendance records every
 * KqJLDealTime minutes. Most tasks pair a static Processing flag with a lock object, so a tick
 * that finds work still running returns instead of queueing. Nothing starts unless OpenWSService
 * or OpenWSServiceMegii is true.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Timers;
using BLL;
using BLL.MegVii;
using BLL.Pensees;
using DBUtility;
using Model;
using Model.AccessLog;

namespace WSFaceAPI
{
    public class StartService
    {
        //程序目录，日志备份在其 Log 下
        private static string R_startPath = AppDomain.CurrentDomain.BaseDirectory;
        //记录调试日志
        public static bool WriteDebugLog = ConfigurationManager.AppSettings["WriteDebugLog"] != null && bool.Parse(ConfigurationManager.AppSettings["WriteDebugLog"]);
        //考勤间隔时间
        public static int KqJLDealTime = ConfigurationManager.AppSettings["KqJLDealTime"] == null ?
           5 : int.Parse(ConfigurationManager.AppSettings["KqJLDealTime"].ToString());
        //初次启动同步时间
        public static int MacTime = ConfigurationManager.AppSettings["MacTime"] == null ?
           5 : int.Parse(ConfigurationManager.AppSettings["MacTime"].ToString());
        //员工照片路径
        public static string HRServerPhotoPath = ConfigurationManager.AppSettings["HRServerPhotoPath"];
        //参数配置
        public static string yf_AppKey = ConfigurationManager.AppSettings["yf_AppKey"] == null ? "" : ConfigurationManager.AppSettings["yf_AppKey"].ToString();
        public static string yf_AppSecret = ConfigurationManager.AppSettings["yf_AppSecret"] == null ? "" : ConfigurationManager.AppSettings["yf_AppSecret"].ToString();
        public static string yf_AppId = ConfigurationManager.AppSettings["yf_AppId"] == null ? "" : ConfigurationManager.AppSettings["yf_AppId"].ToString();
        public static string yf_Url1 = ConfigurationManager.AppSettings["yf_Url1"] == null ? "" : ConfigurationManager.AppSettings["yf_Url1"].ToString();
        public static string yf_Url2 = ConfigurationManager.AppSettings["yf_Url2"] == null ? "" : ConfigurationManager.AppSettings["yf_Url2"].ToString();
        public static string yf_Url3 = ConfigurationManager.AppSettings["yf_Url3"] == null ? "" : ConfigurationManager.AppSettings["yf_Url3"].ToString();
        public static string photo = ConfigurationManager.AppSettings["photo"] == null ? "" : ConfigurationManager.AppSettings["photo"].ToString();
        //是否启用hd对接
        public static bool hd_Enable = ConfigurationManager.AppSettings["hd_Enable"] != null ? bool.Parse(ConfigurationManager.AppSettings["hd_Enable"].ToString()) : false;
        /// <summary>
        /// False when absent; onlineOpenDoorSecond falls back to 10 and ChepaiTcpPort to 9876.
        /// </summary>
        public static bool onlineOpenDoor = ConfigurationManager.AppSettings["onlineOpenDoor"] != null ? bool.Parse(ConfigurationManager.AppSettings["onlineOpenDoor"].ToString()) : false;
        public static int onlineOpenDoorSecond = ConfigurationManager.AppSettings["onlineOpenDoorSecond"] == null ? 10 : int.Parse(ConfigurationManager.AppSettings["onlineOpenDoorSecond"].ToString());
        /// <summary>
        /// This key is required. With SiteAndAttendance missing, ToString is called on null and the
        /// type fails to initialize.
        /// </summary>
        public static int interType = int.Parse(ConfigurationManager.AppSettings["SiteAndAttendance"].ToString());//0为通道1考勤机
        public static Dictionary<string, DateTime> jlSpanTime = new Dictionary<string, DateTime>();
        public static bool isChepaiTcp = ConfigurationManager.AppSettings["isChepaiTcp"] != null ? bool.Parse(ConfigurationManager.AppSettings["isChepaiTcp"]) : false;
        public static int ChepaiTcpPort = ConfigurationManager.AppSettings["ChepaiTcpPort"] == null ? 9876 : int.Parse(ConfigurationManager.AppSettings["ChepaiTcpPort"]);
        //web socket连接配置参数
        public static bool OpenWSService = ConfigurationManager.AppSettings["OpenWSService"] == null || bool.Parse(ConfigurationManager.AppSettings["OpenWSService"].ToString());
        public static bool OpenWSServiceMegii = ConfigurationManager.AppSettings["OpenWSServiceMegii"] != null && bool.Parse(ConfigurationManager.AppSettings["OpenWSServiceMegii"].ToString());




        //启用员警车身份验证
        public static bool YFBlackOpen = ConfigurationManager.AppSettings["YFBlackOpen"] == null ||
            bool.Parse(ConfigurationManager.AppSettings["YFBlackOpen"].ToString());
        //同步图片服务地址
        public static string Domain = ConfigurationManager.AppSettings["Domain"] == null ? "" : ConfigurationManager.AppSettings["Domain"].ToString();
        public static string DeptId = ConfigurationManager.AppSettings["DeptId"] == null ? "" : ConfigurationManager.AppSettings["DeptId"].ToString();
        public static string BasicToken = ConfigurationManager.AppSettings["BasicToken"] == null ? "" : ConfigurationManager.AppSettings["BasicToken"].ToString();
        //人脸开关
        public static bool IsFace= ConfigurationManager.AppSettings["IsFace"] != null && bool.Parse(ConfigurationManager.AppSettings["IsFace"].ToString());


        #region

        /// <summary>
        /// Called from both Service1.OnStart and the Form1 constructor. Both threads start whenever
        /// either flag is on, and each returns at once if its own flag is off.
        /// </summary>
        public static void OnStart()
        {
            try
            {
                //启动websocket开启websocket监控
                if (OpenWSService || OpenWSServiceMegii)
                {
                    //开启澎思监听
                    Thread serverThread = new Thread(StartListening);
                    serverThread.Start();
                    Thread serverKSThread = new Thread(StartKSListening);
                    serverKSThread.Start();


                    //开启澎思监听端口监听
                    //初始化定时检查websocket线程
                    //120秒检查一次websocket服务是否开启
                    System.Timers.Timer wsTimer = new System.Timers.Timer(120000);
                    // AutoReset keeps its default of true, so each timer repeats. The first tick
                    // comes one full interval after start, on a thread-pool thread.
                    wsTimer.Elapsed += new ElapsedEventHandler(OnWsEvent);
                    wsTimer.Enabled = true;
                    //开启旷视监听端口监听
                    System.Timers.Timer wsKSTimer = new System.Timers.Timer(120000);
                    wsKSTimer.Elapsed += new ElapsedEventHandler(OnWsKSEvent);
                    wsKSTimer.Enabled = true;
                    System.Timers.Timer sysLogTimer = new System.Timers.Timer(60000);
                    sysLogTimer.Elapsed += new ElapsedEventHandler(OnSysLogEvent);
                    sysLogTimer.Enabled = true;
                    // 3 × 60000 = 180000 ms.
                    System.Timers.Timer MactimeTimer = new System.Timers.Timer(3 * 60000);
                    MactimeTimer.Elapsed += new ElapsedEventHandler(OnMacTimeEvent);
                    MactimeTimer.Enabled = true;
                    // A KqJLDealTime of 0 or less gives an interval the Timer constructor rejects.
                    // The exception lands in the catch below, while the earlier timers are already
                    // running.
                    System.Timers.Timer DealJlTimer = new System.Timers.Timer(KqJLDealTime * 60000);
                    DealJlTimer.Elapsed += new ElapsedEventHandler(OnJLEvent);
                    DealJlTimer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog("启动websocket 服务异常", ex.Message + ex.StackTrace);
            }
            finally{}
        }
        //澎思
        private static void StartListening()
        {
            if (OpenWSService)
            {
                //加锁防止并发
                if (PenseesLock.Processing == false)
                {
                    // Testing the flag before the lock lets a caller that sees a start in progress
                    // return without waiting. A caller that passed the test just before the flag
                    // was set still waits on the lock, then runs the start again.
                    lock (PenseesLock.objLock)
                    {
                        PenseesLock.Processing = true;
                        try
                        {
                            string msg = "";
                            // When portInUse reports the port taken, KillApplication is called for
                            // that port and the thread sleeps 5 seconds before binding. Any text
                            // left in msg is logged.
                            PortHelper portHelper = new PortHelper();
                            //先检查端口占用情况
                            if (portHelper.portInUse(BLL.Pensees.WSService.port))
                            {
                                //占用需要关闭进程
                                portHelper.KillApplication(BLL.Pensees.WSService.port, ref msg);

                                System.Threading.Thread.Sleep(5000);//睡眠五秒

                                if (!string.IsNullOrEmpty(msg))
                                    LogManage.WriteLogWS("启动澎思websocket 端口有误", msg);
                            }

                            BLL.Pensees.WSService.StartListening();
                        }
                        catch (Exception ex)
                        {
                            LogManage.WriteLogWS("启动澎思websocket异常", "启动澎思websocket异常:" + ex.Message + ex.StackTrace);
                        }
                        finally
                        {
                        }
                        // Cleared inside the lock whether the start succeeded or was caught, so a
                        // later probe can try again.
                        PenseesLock.Processing = false;
                    }
                }
            }
        }
        //是否正常运行
        private static void OnWsEvent(object source, ElapsedEventArgs e)
        {
            // Up to four probes (i = 0 to 3); a success logs and stops. Each failure sleeps 5
            // seconds, and only the fourth calls StartListening. A dead listener therefore costs
            // 20 seconds of waiting before the restart, within the 120-second interval.
            try
            {
                bool isRun = false;
                if (OpenWSService)
                {
                    for (int i = 0; i <= 3; i++)
                    {
                        isRun = BLL.Pensees.WSService.ClientListening();
                        if (!isRun)
                        {
                            Thread.Sleep(5000);//5秒 监测一次
                            if (i == 3)
                            {
                                LogManage.WriteLogWS("启动澎思websocket失败后重新启动", "启动澎思websocket失败后重新启动");
                                StartListening();
                            }
                        }
                        else
                        { LogManage.WriteLogWS("澎思websocket正常运行", "澎思websocket正常运行"); break; }
                    }
                }


            }
            catch (Exception ex)
            {
                LogManage.WriteLogWS("澎思websocket监测异常", "澎思websocket监测异常:" + ex.Message + ex.StackTrace);
            }
        }

        //旷视
        private static void StartKSListening()
        {
            // Same pattern as StartListening, using the MegVii port and MegViiLock, but it also
            // writes the start entry to the general log.
            if (OpenWSServiceMegii)
            {
                //加锁防止并发
                if (MegViiLock.Processing == false)
                {
                    lock (MegViiLock.objLock)
                    {
                        LogManage.WriteLog("启动MegVii", "启动MegVii....");
                        LogManage.WriteLogKS("启动MegVii", "启动MegVii....");
                        MegViiLock.Processing = true;
                        try
                        {
                            string msg = "";
                            PortHelper portHelper = new PortHelper();
                            //先检查端口占用情况
                            if (portHelper.portInUse(BLL.MegVii.WSService.port))
                            {
                                //占用需要关闭进程
                                portHelper.KillApplication(BLL.MegVii.WSService.port, ref msg);

                                System.Threading.Thread.Sleep(5000);//睡眠五秒

                                if (!string.IsNullOrEmpty(msg))
                                    LogManage.WriteLogKS("启动MegVii websocket 端口有误", msg);
                            }

                            BLL.MegVii.WSService.StartListening();
                        }
                        catch (Exception ex)
                        {
                            LogManage.WriteLogKS("启动MegVii websocket异常", "启动MegVii websocket异常:" + ex.Message + ex.StackTrace);
                        }
                        finally
                        {
                        }
                        MegViiLock.Processing = false;
                    }
                }
            }
        }
        //是否正常运行
        private static void OnWsKSEvent(object source, ElapsedEventArgs e)
        {
            // Mirrors OnWsEvent for MegVii: four probes 5 seconds apart, then StartKSListening
            // after the last failure.
            try
            {
                bool isRun = false;
                if (OpenWSServiceMegii)
                {
                    for (int i = 0; i <= 3; i++)
                    {
                        isRun = BLL.MegVii.WSService.ClientListening();
                        if (!isRun)
                        {
                            Thread.Sleep(5000);//5秒 监测一次
                            if (i == 3)
                            {
                                LogManage.WriteLogKS("启动MegVii websocket失败后重新启动", "启动MegVii websocket失败后重新启动");
                                StartKSListening();
                            }
                        }
                        else
                        { LogManage.WriteLogKS("MegVii websocket正常运行", "MegVii websocket正常运行"); break; }
                    }
                }


            }
            catch (Exception ex)
            {
                LogManage.WriteLogKS("MegVii websocket监测异常", "MegVii websocket监测异常:" + ex.Message + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// 日志备份清除任务（每隔一分钟监测一次）
        /// </summary>
        private static void OnSysLogEvent(object source, ElapsedEventArgs e)
        {
            //首先判断是否到点了
            System.DateTime dt = System.DateTime.Now;
            // A tick arriving during a long backup returns at once. The finally clears the flag
            // even when BackupLog throws, and that exception is swallowed.
            if (LogManageLock.Processing == false)
            {
                lock (LogManageLock.objLock)
                {
                    LogManageLock.Processing = true;
                    try
                    {
                        LogManage.BackupLog(R_startPath);

                        // With a 60-second timer, the 01:00–01:03 window is hit about four times a
                        // night, each forcing a full collection.
                        if (dt.Hour == 1 && dt.Minute <= 3)
                            GC.Collect();

                    }
                    catch (Exception ex)
                    { }
                    finally { LogManageLock.Processing = false; }
                }
            }
        }
        /// <summary>
        /// A plain flag with no lock, unlike the other tasks.
        /// </summary>
        private static bool macTimeProcessing = false;
        /// <summary>
        /// Every three minutes asks BLL.MacTime.UpdateConTime to update device time. A tick that
        /// finds the flag still set during minutes 0–9 of the hour clears it. The next tick then
        /// runs even if an earlier call never returned.
        /// </summary>
        private static void OnMacTimeEvent(object source, ElapsedEventArgs e)
        {


            //恢复时间同步
            if (macTimeProcessing == false)
            {
                macTimeProcessing = true;
                try
                {
                    BLL.MacTime.UpdateConTime();
                    macTimeProcessing = false;

                }
                catch (Exception ex)
                {
                    // Only the exception message is logged; the finally still clears the flag.
                    BLL.LogManage.WriteLog(AllLogType.启动程序时间.ToString(), string.Format("【OnMacTimeEvent】设备时间更新异常，{0}", ex.Message));
                }
                finally { macTimeProcessing = false; }
            }
            else if (DateTime.Now.Minute < 10) macTimeProcessing = false;

        }
        //定时处理记录到正式流水中

        private static void OnJLEvent(object source, ElapsedEventArgs e)
        {
            // Same flag-then-lock guard as OnSysLogEvent, around KqJLDeal.DealKqJl. With the
            // default 5 minutes, a run longer than five minutes makes the next tick return without
            // work.
            if (KqJLDealLock.Processing == false)
            {
                lock (KqJLDealLock.objLock)
                {
                    KqJLDealLock.Processing = true;
                    try
                    {
                        KqJLDeal.DealKqJl();
                    }
                    catch (Exception ex)
                    {
                        // The message is logged under AllLogType.启动程序时间, and the next tick
                        // retries.
                        BLL.LogManage.WriteLog(AllLogType.启动程序时间.ToString(), string.Format("【OnJLEvent】考勤记录定时处理到正式表异常，{0}", ex.Message));
                    }
                    finally { KqJLDealLock.Processing = false; }
                    KqJLDealLock.Processing = false;
                }
            }
        }

        /// <summary>
        /// All members are static; creating an instance does nothing.
        /// </summary>
        public StartService() { }



    }
}
