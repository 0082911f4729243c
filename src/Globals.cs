/*
 * Keeps the state shared across the app and the helpers that act on it: a per-user registry key
 * for settings, the Lync client handle, a wrap-up flag and the status text shown in the window.
 * The presence helpers put only the fields that need changing into a dictionary and publish it
 * asynchronously through the signed-in user's Self object. HasAudioCall uses ContainsAVCall to
 * scan the user's own conversations and those of delegator clients. The registry helpers read and
 * write string values and write any exception to the console; CheckAllReg seeds default values so
 * that later reads find them. lc must be assigned before the Lync helpers can work; until then
 * their exceptions are caught and they do nothing.
 */
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace PelraDor
{
    class Globals
    {
        /// <summary>
        /// CreateSubKey opens the key, or creates it if it is missing, with write access when the
        /// type is first used; SetKey, GetKey and CheckKey all go through this one handle.
        /// </summary>
        public static Microsoft.Win32.RegistryKey MyRegKey = Registry.CurrentUser.CreateSubKey("Software\\Contoso Voice\\PelraDor");

        /// <summary>
        /// Assigned in MainWindow.Window_Loaded; before that every Lync helper fails inside its own
        /// try, and HasAudioCall returns false.
        /// </summary>
        public static LyncClient lc;

        /// <summary>
        /// Set by the wrap-up task and read by each timer tick, which leaves presence alone while
        /// it is true.
        /// </summary>
        public static bool isWrapUp = false;

        /// <summary>
        /// The timer copies this text into the status bar on every tick; both the timer thread and
        /// the wrap-up task write it.
        /// </summary>
        public static string myStatus = "Idle...";

        public static void setLyncStatus(ContactAvailability newState, string activityId, string newstatustext)
        {
            // Set before the try, so the window shows the new text even if publishing fails.
            Globals.myStatus = newstatustext;

            try
            {
                Dictionary<PublishableContactInformationType, object> userInfo = new Dictionary<PublishableContactInformationType, object>();

                // Availability is sent only when it differs from the current value, so repeated
                // calls with Free do not republish it; the activity and the note are sent on every
                // call when they are non-empty.
                if ((ContactAvailability)lc.Self.Contact.GetContactInformation(ContactInformationType.Availability) != newState)
                {
                    userInfo.Add(PublishableContactInformationType.Availability, newState);
                }

                if (!String.IsNullOrEmpty(activityId))
                {
                    userInfo.Add(PublishableContactInformationType.ActivityId, activityId);
                }
                
                if (!String.IsNullOrEmpty(newstatustext))
                {
                    userInfo.Add(PublishableContactInformationType.PersonalNote, newstatustext);
                }

                // The completion callback is empty, so the result of the publish is never checked.
                object[] AsyncState = new object[] { lc.Self };

                lc.Self.BeginPublishContactInformation(
                    userInfo,
                    (asyncResult) => { },
                    AsyncState
                );

            }
            catch { }
        }

        /// <summary>
        /// With an empty or null location the dictionary stays empty and it is still passed to the
        /// publish call.
        /// </summary>
        public static void setLyncLocation(string location)
        {
            try
            {
                Dictionary<PublishableContactInformationType, object> userInfo = new Dictionary<PublishableContactInformationType, object>();

                if (!String.IsNullOrEmpty(location))
                {
                    userInfo.Add(PublishableContactInformationType.LocationName, location);
                }

                object[] AsyncState = new object[] { lc.Self };

                lc.Self.BeginPublishContactInformation(
                    userInfo,
                    (asyncResult) => { },
                    AsyncState
                );

            }
            catch { }
        }

        public static bool HasAudioCall()
        {
            // The loops do not stop at the first match; an exception for a single conversation or
            // delegator is treated as "no call" there and the scan goes on.
            bool hac = false;

            try
            {
                foreach (Conversation convo in lc.ConversationManager.Conversations)
                {
                    try
                    {
                        if (ContainsAVCall(convo))
                        {
                            hac = true;
                        }
                    }
                    catch { }
                }

                // Conversations handled through delegator clients count as calls too.
                foreach (DelegatorClient dc in lc.DelegatorClients)
                {
                    try
                    {
                        foreach (Conversation convo in dc.ConversationManager.Conversations)
                        {
                            try
                            {
                                if (ContainsAVCall(convo))
                                {
                                    hac = true;
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }

            }
            catch { }

            return hac;
        }

        public static bool ContainsAVCall(Conversation c)
        {
            try
            {
                // True when the conversation has an AudioVideo modality in any state other than
                // Invalid.
                return c.Modalities.ContainsKey(ModalityTypes.AudioVideo) &&
        c.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Invalid;
            }
            catch { return false; }
        }

        /// <summary>
        /// The value is stored as a string; failures are written to the console and not rethrown.
        /// </summary>
        public static void SetKey(string keyname, string keyvalue)
        {
            try
            {
                MyRegKey.SetValue(keyname, keyvalue);
            }
            catch (Exception ex)
            {
                // Line and column come from frame 0 and read 0 when no file information is
                // available.
                StackTrace st = new StackTrace(ex,true);
                string error_msg = "BReg.SetKey: An Error was trapped in Contoso Voice Operator Console.\r\n" + ex.Source.ToString() + "\r\n";
                error_msg += st.GetFrame(0).GetMethod().Name + "\r\n" + ex.Message.ToString() + "\r\n";
                error_msg += "Line: " + st.GetFrame(0).GetFileLineNumber();
                error_msg += "Column: " + st.GetFrame(0).GetFileColumnNumber();
                Console.Write(error_msg);
            }
        }

        public static string GetKey(string keyname)
        {
            string KeyValue = "";
            try
            {
                // A missing value makes GetValue return null, and ToString then throws; the catch
                // turns this into "", which is what callers get for any absent key.
                KeyValue = MyRegKey.GetValue(keyname).ToString();
            }
            catch (Exception ex)
            {
                KeyValue = "";
                StackTrace st = new StackTrace(ex, true);
                string error_msg = "BReg.GetKey: (" + keyname + ") An Error was trapped in Contoso Voice Operator Console.\r\n" + ex.Source.ToString() + "\r\n";
                error_msg += st.GetFrame(0).GetMethod().Name + "\r\n" + ex.Message.ToString() + "\r\n";
                error_msg += "Line: " + st.GetFrame(0).GetFileLineNumber();
                error_msg += "Column: " + st.GetFrame(0).GetFileColumnNumber();
                Console.Write(error_msg);
            }
            return KeyValue;
        }

        /// <summary>
        /// A value is written only when the name is absent, so existing values, including ones the
        /// user has changed, are kept.
        /// </summary>
        public static void CheckKey(string keyname, string defaultkeyvalue)
        {
            try
            {
                if (MyRegKey.GetValue(keyname) == null)
                {
                    try
                    {
                        MyRegKey.SetValue(keyname, defaultkeyvalue);
                    }
                    catch (Exception ex)
                    {
                        StackTrace st = new StackTrace(ex, true);
                        string error_msg = "BReg.CheckKey: An Error was trapped in Contoso Voice Operator Console.\r\n" + ex.Source.ToString() + "\r\n";
                        error_msg += st.GetFrame(0).GetMethod().Name + "\r\n" + ex.Message.ToString() + "\r\n";
                        error_msg += "Line: " + st.GetFrame(0).GetFileLineNumber();
                        error_msg += "Column: " + st.GetFrame(0).GetFileColumnNumber();
                        Console.Write(error_msg);
                    }
                }
            }
            catch { }
        }

        public static void CheckAllReg()
        {
            try
            {
                // WrapTime is a count of seconds; MainWindow multiplies it by 1000 for
                // Thread.Sleep, so the default gives a pause of 30000 ms.
                Globals.CheckKey("WrapTime", "30");
                Globals.CheckKey("StartMinimized", "0");
                Globals.CheckKey("PublishLocation", "1");
            }
            catch { }
        }

    }
}
