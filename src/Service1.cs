/*
 * Windows service host for the websocket listeners. Starting it hands everything to
 * StartService.OnStart, and stopping it stops the Pensees and MegVii servers.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Diagnostics;
using DBUtility;
using Model;
using System.Net.Sockets;
using System.Timers;
using BLL.Pensees;
using BLL;
using Model.AccessLog;
using BLL.MegVii;

namespace WSFaceAPI
{
    public class Service1 : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

        public Service1()
        {
            try
            {
                // A failure here is logged instead of rethrown, so construction still completes
                // and the service can be run.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                LogManage.WriteLog("启动websocket 服务初始化异常", ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// The start arguments are ignored; all settings come from the app configuration read by
        /// StartService.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            StartService.OnStart();
        }
        protected override void OnStop()
        {
            try
            {
                //结束监听：本进程由服务宿主在服务停止后结束，监听线程与定时器随之结束，不按进程名结束进程
                try
                {
                    // The null-conditional calls skip a server whose static field is still null. A
                    // stop failure is logged and the service still stops.
                    BLL.Pensees.WSService.server?.Stop();
                    BLL.MegVii.WSService.server?.Stop();
                }
                catch (Exception ex)
                {
                    LogManage.WriteLog("websocket 服务结束", "websocket 服务结束");
                }
            }
            finally { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
