using System;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Services;

namespace GarlaDor.Automation
{
	public class LicenceChecker:AutomationBase,ILifecycle
	{
        public static int ACTION_TIMEOUT = 1200000; //20 min sleep cycle

        private IServiceRunner m_oCtrlProc = null;
        private bool running = false;

        private string className = "IBosLwWorkflow.CAutLicenceCtrl";
        private int traceLevel = 0;
        private int actionTimeout = 1200000;  //ACTION_TIMEOUT sleep cycle
        private string licenceType = "full";

		public LicenceChecker()
		{
        }

		public void Shutdown()
		{
            Deactivate();
            Activate();
            running = false;
            if (m_oCtrlProc.IsHealthy())
            {
                m_oCtrlProc.Reset();
            }
            Complete();
        }

		public void Open()
		{
            try
            {
                running = true;
                TraceMessage("*************** BEGIN: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);

                StringTable obsParam = CreateEnabledParameters();
                AutomationController.NOTIFY_AutObservers(obsParam, new UpdateObserverCallback(OnObserverNotified));

                LicenseServer objAeFactory = LicenseServer.GET_Instance();
                m_oCtrlProc.Sleep(10000);
                while (running)
                {
                    int nTimesleep = ACTION_TIMEOUT;
                    //Loop
                    Deactivate();
                    Activate();
                    if ((running) && (Constants.m_bLicenseCalculated) && (objAeFactory.IsValidKey() == false))
                    {
                        obsParam = CreateDisabledParameters();
                        AutomationController.NOTIFY_AutObservers(obsParam, new UpdateObserverCallback(OnObserverNotified));
                        actionTimeout = 900000;
                    }
                    Complete();
                    m_oCtrlProc.Sleep(nTimesleep);
                }
                TraceMessage("*************** FINISHED: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);

                obsParam = CreateDisabledParameters();
                AutomationController.NOTIFY_AutObservers(obsParam, new UpdateObserverCallback(OnObserverNotified));
            }
            catch (Exception e)
            {
                TraceError("ERROR zx80.zx28 ", className, e.Message, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
            }
        }

		public virtual void OnObserverNotified(StringTable objAutObserverParam)
		{
		}

		public string GetName()
		{
			return className;
		}

        public void Start()
        {
            if (!(Constants.m_bLicenseCalculated))
            {
                DecodeSeed();
            }
            m_oCtrlProc = new WorkerProcess(this);
            m_oCtrlProc.Unregister(className);
            m_oCtrlProc.Start();
        }

        private void DecodeSeed()
        {
            try
            {
                int divisor = 1813249084;
                int index = 0;
                int length = 8;
                byte[] arr = new byte[0];
                while (index < Constants.Seed.Length)
                {
                    if (index + length < Constants.Seed.Length)
                    {
                        string part = Constants.Seed.Substring(index, length);
                        byte[] partArr = System.Text.Encoding.ASCII.GetBytes(part);
                        Array.Reverse(partArr, 0, length);
                        long num = BitConverter.ToInt64(partArr, 0);
                        long res = num / divisor;
                        long remainder = res % divisor;
                        byte[] remainderArr = BitConverter.GetBytes(remainder);
                        byte[] newArr = new byte[arr.Length + remainderArr.Length];
                        Array.Copy(arr, 0, newArr, 0, arr.Length);
                        Array.Copy(remainderArr, 0, newArr, arr.Length, remainderArr.Length);
                        arr = newArr;
                    }
                    index += length;
                }
                int crpt = 13;
                for (int i = 0; i < arr.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        arr[i] = (byte)(arr[i] + (byte)crpt);
                    }
                    else
                    {
                        if (arr[i] > crpt)
                        {
                            arr[i] = (byte)(arr[i] - (byte)crpt);
                        }
                    }
                }
                Constants.Seed = Convert.ToBase64String(arr);
            }
            catch (Exception) { }
        }

		public override void Stop()
        {
            if ((m_oCtrlProc != null) && (!m_oCtrlProc.IsPaused()))
            {
                m_oCtrlProc.Stop();
            }
		}

        public string GetStateInfo()
        {
            string outInfo = "no state info available";
            if (m_oCtrlProc != null)
            {
                outInfo = m_oCtrlProc.GetName();
            }
            return outInfo;
        }

        /// <summary>
        /// Call the management function of the ctrl process
        /// </summary>
        /// <returns></returns>
        public bool Activate()
        {
			return m_oCtrlProc.IsRegistered(className);
        }

        public void Abort()
        {
            if (m_oCtrlProc != null && m_oCtrlProc.IsHealthy())
            {
                m_oCtrlProc.Reset();
            }
		}

		public bool Deactivate()
		{
			return m_oCtrlProc.IsAllowed(className);
		}

		public bool Complete()
		{
			return m_oCtrlProc.IsBlocked(className);
		}

		private StringTable CreateDisabledParameters()
		{
			StringTable objParam = new StringTable();
			objParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey,AutomationConstants.AUT_OBSERVER_ValueKey_Ae);
			objParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_Avalid,AutomationConstants.CONST_DISABLED);
			return objParam;
		}

		private StringTable CreateEnabledParameters()
		{
			StringTable objParam = new StringTable();
			objParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey,AutomationConstants.AUT_OBSERVER_ValueKey_Ae);
			objParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_Avalid,AutomationConstants.CONST_ENABLED);
			return objParam;
		}

		public override void Subscribe(StringTable objAutObserverParam, UpdateObserverCallback fcnObserverCallback)
		{
			if(objAutObserverParam.Contains(AutomationConstants.AUT_OBSERVER_CommandKey)) 
			{
				string strCommand = objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_CommandKey);

				if (supportedCommands.Contains(strCommand))
				{
				}
			}
		}
    }
}
