using System;
using System.IO;
using System.Threading;
using GarlaDor.Common;
using GarlaDor.Services;

namespace GarlaDor.Pages
{
    /// <summary>
    /// Klasse SessionStore
    /// </summary>
    public class SessionStore : ILifecycle
    {
       #region private property
       /// <summary>
       /// Every lock in this class is the monitor of this dictionary, so AcquireLock/ReleaseLock
       /// and GetSession(string) exclude each other.
       /// </summary>
       private ObjectDictionary m_objSessions = null;

       ///<summary> 
       ///<para>Description:    Componentname
       ///</para>
       ///</summary>
       private string m_strComponentName = "IBosLwWorkflow.CMtSessionCtrl";

       ///<summary> 
       ///<para>Description:    Controller
       ///</para>
       ///</summary>
       private IServiceRunner m_oCtrlProc = null;
       /// <summary>
       /// Keeps the loop in Open running. Shutdown clears it under the lock.
       /// </summary>
       private bool m_bActiv = false;

       ///<summary> 
       ///<para>Description:    Systemstatus
       ///</para>
       ///</summary>
       private string m_strPathSystemState = "";
       /// <summary>
       /// Set once in the constructor. It is 0 when the file time could not be read.
       /// </summary>
       private long m_lngDateLastWriteTimeStamp = 0;
       private bool m_bSheduler = false;
       #endregion

       #region public method
       ///<summary>
       ///<para>Name/Label:           SessionStore</para>
       ///<para>Description:          main constructor</para>
       ///<param name="strlPathSystemState">systemstate path</param>
       ///</summary>
       private SessionStore(){}
       public SessionStore(string strlPathSystemState)
       {
           m_objSessions = new ObjectDictionary();
           m_strPathSystemState = strlPathSystemState;
           
           m_lngDateLastWriteTimeStamp = GetLastWriteTimeStamp(strlPathSystemState);
       }//Constructor

       ///<summary>
       ///<para>Actkind/Name/Label:   Add</para>
       ///<para>Description:          add an new entry to the session collection</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///<param name="strIp">session ip address</param>
       ///<param name="objSession">session object</param>
       ///</summary>
       public string Add(string strIp, ProxySession objSession)
       {
           // Nothing is stored unless the IP is non-empty, the session is non-null and the worker
           // allows access. The IP is returned in every case.
           if (strIp != null && objSession != null && strIp != "" && this.TryLock())
           {
               this.AcquireLock();
               m_objSessions.ReplaceEntry("delete_", strIp, objSession);
               this.ReleaseLock();
           }
           return strIp;
       }//method

       ///<summary>
       ///<para>Actkind/Name/Label:   Contains</para>
       ///<para>Description:          searches an entry</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///<param name="strIp">session ip address</param>
       ///</summary>
       public bool Contains(string strIp)
       {
           bool bResult = false;
           // When the worker denies access, the result is false, the same as for an unknown IP.
           if (this.TryLock())
           {
               this.AcquireLock();
               bResult = m_objSessions.Contains(strIp);
               this.ReleaseLock();
           }
           return bResult;
       }//method

       ///<summary>
       ///<para>Actkind/Name/Label:   Shutdown</para>
       ///<para>Description:          shutdown controller method </para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
      public void Shutdown()
       {
          // The TryLock result is ignored. Shutdown always takes the lock so the flag change
          // cannot interleave with a sweep.
          this.TryLock();
          this.AcquireLock();
          m_bActiv = false;
          if (m_oCtrlProc != null && m_oCtrlProc.IsHealthy() == true)
          {
              m_oCtrlProc.Reset();
          }
          this.ReleaseLock();
       }//method Shutdown

       ///<summary>
       ///<para>Actkind/Name/Label:   Open</para>
       ///<para>Description:          run controller method </para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
      public void Open()
      {
          // Start must run first. Without a worker the first Sleep throws, and the catch below
          // ends the loop silently.
          try
          {
              m_bActiv = true;
              // 60000 ms, so expired sessions are marked at most about once a minute.
              int SLEEPTIME = 60000;
              while (m_bActiv)
              {
                  // The sleep happens before the lock is taken, so Add and Contains are not
                  // blocked while waiting.
                  this.TryLock();
                  m_oCtrlProc.Sleep(SLEEPTIME);
                  this.AcquireLock();
                  // Checked again after the sleep, so a Shutdown during the wait prevents one more
                  // sweep.
                  if (m_bActiv)
                  {
                      Process();
                  }//if
                  this.ReleaseLock();
              }//while
          }//try
          catch (System.Exception)
          {
          }//catch
      }//method Open

      ///<summary>
      ///<para>Actkind/Name/Label:   Count</para>
      ///<para>Description:          number of entries </para>
      ///<para>Duration:</para>
      ///<para>Result:</para>
      ///</summary>
      public int Count()
      {
          return m_objSessions.Count();
      }//method Count
      
      ///<summary>
      ///<para>Actkind/Name/Label:   GetSession</para>
      ///<para>Description:          gibt ein Sessionobjekt zu einer IP-Adresse zurück</para>
      ///<para>Duration:</para>
      ///<para>Result:</para>
      ///<param name="strIp">session ip address</param>
      ///</summary>
      public ProxySession GetSession(string strIp)
      {
          ProxySession objResult = null;
          // Same monitor as AcquireLock. The finally block releases it even if the cast throws.
          Monitor.Enter(m_objSessions);
          try
          {
              object objValue = m_objSessions.Get(strIp);
              if (objValue != null)
              {
                  objResult = (ProxySession)objValue;
              }
          }
          finally
          {
              Monitor.Exit(m_objSessions);
          }
          return objResult;
      }//method GetSession

      ///<summary>
      ///<para>Actkind/Name/Label:   GetSession</para>
      ///<para>Description:          gibt ein Sessionobjekt zu einer Position zurück</para>
      ///<para>Duration:</para>
      ///<para>Result:</para>
      ///<param name="intPos">index</param>
      ///</summary>
      public ProxySession GetSession(int intPos)
      {
          ProxySession objResult = null;
          object objValue = m_objSessions.Get(intPos);
          if (objValue != null)
          {
              objResult = (ProxySession)objValue;
          }
          return objResult;
      }//method GetSession

       ///<summary>
       ///<para>Actkind/Name/Label:   GetName</para>
       ///<para>Description:          Gibt den Controllername zurück</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
      public string GetName()
       {
          return m_strComponentName;
       }//method GetName
       

       ///<summary> 
       ///<para>Actkind/Name/Label: Start</para>
       ///<para>Description:        Prozess Starten</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public void Start()
       {
          // Each Start creates a new worker and unregisters this component name before starting
          // it.
          m_oCtrlProc = new WorkerProcess(this);
          m_oCtrlProc.Unregister(m_strComponentName);
          m_oCtrlProc.Start();
       }//method Start

       
       ///<summary>
       ///<para>Actkind/Name/Label:   Stop</para>
       ///<para>Description:          halt controller method </para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
      public void Stop()
       {
          // Prozess Beenden
          if (m_oCtrlProc != null && m_oCtrlProc.IsPaused() == false)
          {
              m_oCtrlProc.Stop();
          }//if
       }//method Stop


       ///<summary>
       ///<para>Actkind/Name/Label:   GetState</para>
       ///<para>Description:          Gibt den aktuellen Zustand des Controllers zurück </para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public string GetState()
       {
          string strResult = "no state info available";
          
          if (m_oCtrlProc != null)
          {
             strResult = m_oCtrlProc.GetName();
          }
          return strResult;
       }//method GetState

       ///<summary>
       ///<para>Actkind/Name/Label:   AcquireLock</para>
       ///<para>Description:          resource sperren.</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public bool AcquireLock()
       {
          bool bResult = false;
          // The monitor is always entered, whatever the return value says. The result only reports
          // registration, and every call must be paired with ReleaseLock.
          Monitor.Enter(m_objSessions);
          if (m_oCtrlProc != null)
          {
             bResult = m_oCtrlProc.IsRegistered(m_strComponentName);
          }
          return bResult;
       }//method AcquireLock


       ///<summary>
       ///<para>Actkind/Name/Label:   Abort</para>
       ///<para>Description:          resets the controller process if it is running</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public void Abort()
       {
        if (m_oCtrlProc != null && m_oCtrlProc.IsHealthy() == true)
         {
             m_oCtrlProc.Reset();
         }//if
       }//method Abort

       ///<summary>
       ///<para>Actkind/Name/Label:   TryLock</para>
       ///<para>Description:          resource sperren.</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public bool TryLock()
       {
          // Takes no lock and only asks the worker for permission. Without a worker, access is
          // always allowed.
          bool bResult = true;
          if (m_oCtrlProc != null)
          {
              bResult = m_oCtrlProc.IsAllowed(m_strComponentName);
          }
          return bResult;
       }//method TryLock
      
       ///<summary>
       ///<para>Actkind/Name/Label:   ReleaseLock</para>
       ///<para>Description:          resource lösen.</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public bool ReleaseLock()
       {
          bool bResult = false;
          if (m_oCtrlProc != null)
          {
             bResult = m_oCtrlProc.IsBlocked(m_strComponentName);
          }
          // Exits the monitor whatever IsBlocked returns. Called on a thread that does not hold
          // it, Monitor.Exit throws SynchronizationLockException.
          Monitor.Exit(m_objSessions);
          return bResult;
       }//method ReleaseLock
       #endregion

       #region private methodes

       ///<summary>
       ///<para>Actkind/Name/Label:   Process</para>
       ///<para>Description:          marks expired sessions </para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       private void Process()
       {
           // Runs inside the lock taken in Open. Exceptions are swallowed here, so Open still
           // reaches ReleaseLock.
           try
           {
               // The count is read once before the loop. Clear renames keys rather than removing
               // them, so positions are not shifted by the marking.
               for (int i = m_objSessions.Count(), j = 0; j < i; j++)
               {
                   ProxySession objSessTemp = (ProxySession)(m_objSessions.Get(j));
                   string strKey = m_objSessions.GetKeyAsString(j);
                   // GetExpiryTicks must be on the same local-time tick scale as DateTime.Now.
                   long lngTicks = DateTime.Now.Ticks;
                   if (lngTicks > objSessTemp.GetExpiryTicks())
                   {
                       Clear(strKey);
                   }//if
               }//for

           }//try
           catch (System.Exception)
           {
           }//catch
       }//method Process

       ///<summary>
       ///<para>Actkind/Name/Label:   Clear</para>
       ///<para>Description:          clear session collection </para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///</summary>
       public void Clear(string ip)
       {
           if (ip != null && ip != "")
           {
               // Expired sessions are marked with the "delete_" prefix, the same prefix Add passes
               // to ReplaceEntry. Clear takes no lock of its own.
               m_objSessions.RenameKey(ip, "delete_" + ip);
           }
       }//method Clear

       ///<summary>
       ///<para>Actkind/Name/Label:   GetLastWriteTimeStamp</para>
       ///<para>Description:          last write time of a file in ticks</para>
       ///<para>Duration:</para>
       ///<para>Result:</para>
       ///<param name="strPath">file path</param>
       ///</summary>
       private long GetLastWriteTimeStamp(string strPath)
       {
           long lngResult = 0;
           try
           {
               // Any exception, for example from a null or invalid path, leaves the result at 0.
               lngResult = System.IO.File.GetLastWriteTime(strPath).Ticks;
           }//try
           catch (System.Exception)
           {
           }//catch
           return lngResult;
       }//method GetLastWriteTimeStamp
       #endregion
   }//class SessionStore
}//Namespace GarlaDor.Pages
