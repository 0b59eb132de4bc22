using System;
using System.IO;
using System.Collections.Generic;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Binary-serialised as a whole to the FTState file; renaming fields breaks loading of files
    /// already saved.
    /// </summary>
    [System.Serializable]
    class FTStates
    {
        public bool IsTipsForceOn = false;
        public Dictionary<string, int> CloseCount = new Dictionary<string, int>();
        public Dictionary<string, DateCount> TriedCount = new Dictionary<string, DateCount>();
    }

    /// <summary>
    /// To base on year and day of year rather than 24 hours.
    /// </summary>
    [Serializable]
    class DateCount
    {
        public int count=0;
        public DateTime lastDate = DateTime.Now;
    }

    static class FunctionTipState
    {
        private static FTStates states = new FTStates();
        private static string datapath = "";
        private static string stateFile = "";

        static FunctionTipState()
        {
            datapath = Domain.Model.DataPath + "State";
            stateFile = datapath + "\\FTState";
            if (!Directory.Exists(datapath))
            {
                Directory.CreateDirectory(datapath);
            }
            Restore();
        }

        public static bool IsAllLearnt()
        {
            return IsLearnt("CommandEntry") &&
            IsLearnt("FindText") &&
            IsLearnt("IconBrowse") &&
            IsLearnt("TickUntick");
        }

        public static bool IsLearnt(string name)
        {
            // Learnt after 3 tried days beyond the first, or after the tip has been closed 5
            // times.
            return ((GetTriedDayCount(name) >= 3) || ((GetClosedCount(name) >= 5) ? true : false));
        }

        public static void IncTriedDayCount(string name)
        {
            if (states.TriedCount.ContainsKey(name))
            {
                // Counts at most once per calendar day, however many hours apart.
                if ((states.TriedCount[name].lastDate.Year!=DateTime.Now.Year) || (states.TriedCount[name].lastDate.DayOfYear!=DateTime.Now.DayOfYear))
                {
                    states.TriedCount[name].lastDate=DateTime.Now;
                    states.TriedCount[name].count++;
                }
            }
            else
            {
                states.TriedCount.Add(name, new DateCount());
            }
            Persist();
        }

        /// <summary>
        /// Get the tried count if number of days
        /// </summary>
        public static int GetTriedDayCount(string name)
        {
            if (states.TriedCount.ContainsKey(name))
            {
                return states.TriedCount[name].count;
            }
            else
            {
                return 0;
            }
        }

        public static void IncClosedCount(string name)
        {
            if (states.CloseCount.ContainsKey(name))
            {
                states.CloseCount[name] = states.CloseCount[name] + 1;
            }
            else
            {
                states.CloseCount.Add(name,1);
            }
            Persist();
        }
        
        public static int GetClosedCount(string name)
        {
            if (states.CloseCount.ContainsKey(name))
            {
                return states.CloseCount[name];
            }
            else
            {
                return 0;
            }
        }

        public static void EnableTipsForceOn(bool tf)
        {
            states.IsTipsForceOn = tf;
            Persist();
        }

        public static bool IsTipsForceOn()
        {
            return states.IsTipsForceOn;
        }

        /// <summary>
        /// Called on every change; failures are logged and the state stays in memory only.
        /// </summary>
        public static void Persist()
        {
            try
            {
                if (!Directory.Exists(datapath))
                {
                    Directory.CreateDirectory(datapath);
                }
                Serializer ser = new Serializer();
                ser.Serialize(stateFile, states);         
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// An unreadable file resets the state to defaults and a missing file keeps the current
        /// state, so startup does not fail.
        /// </summary>
        public static void Restore()
        {
            try
            {                
                if (File.Exists(stateFile))
                {
                    try
                    {
                        Serializer ser = new Serializer();
                        states = (FTStates)ser.DeSerialize(stateFile);                          
                    }
                    catch
                    {
                        states = new FTStates();
                    }
                }
            }
            catch
            {               
            }
        }
    }
}
