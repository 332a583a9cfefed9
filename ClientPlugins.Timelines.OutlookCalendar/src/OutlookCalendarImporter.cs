/*
 * Reads Outlook appointments through late-bound COM calls and turns them into timeline activities,
 * and lists the calendar folders a user can choose from. GetEvents attaches to or starts Outlook
 * and builds one group per Outlook category. For each chosen calendar it makes that calendar's
 * root group the default in a shared OutlookGroups list, filters the calendar's items by date and
 * turns each overlapping appointment into an Activity clipped to the requested range.
 * GetAllCalendarFolders starts Outlook and walks its folder tree with the recursive GetAllFolders,
 * collecting backslash-joined paths and entry ids. COM objects are released with
 * Marshal.ReleaseComObject as each step finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns activities for appointments in the given calendars that overlap from..to. The
        /// two factories supply fresh Group and Activity objects. useCategories groups by the first
        /// Outlook category; otherwise appointments are grouped by subject. dayStartShift is used
        /// only in the all-day test.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            // Declared outside the try so the finally can release whichever instance was obtained;
            // it stays null if neither attaching nor creating succeeds.
            object outlookApplication = null;
            try
            {
                try
                {
                    try
                    {
                        // Attaching to a running instance is tried first. A COMException from this
                        // call or the retry falls to the outer catch, which starts a new instance.
                        outlookApplication = Finkit.ManicTime.Common.Win32.COM.MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException ex)
                    {
                        // Only a FileNotFoundException with this message is logged and retried
                        // once. Any other is rethrown and leaves the method, because the outer
                        // catch handles only COMException.
                        if (!ex.Message.Contains("Import/Export settings failed"))
                        {
                            throw;
                        }

                        ApplicationLog.WriteError(ex);

                        // Let us try again since try-catch doesn't seems to be working
                        outlookApplication = Finkit.ManicTime.Common.Win32.COM.MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException ex)
                {
                    ApplicationLog.WriteError(ex);
                    // No running Outlook could be reached, so a new instance is created from its
                    // ProgID.
                    outlookApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                // The session opens the chosen calendars by id; the MAPI namespace is used for
                // categories and the default folder.
                object session = outlookApplication.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null, outlookApplication, new object[] { });

                List<Activity> converted = new List<Activity>();

                // Shared by every calendar in the loop: category groups are added once, while
                // SetDefaultGroup swaps in each calendar's root group in turn.
                OutlookGroups outlookGroups = new OutlookGroups();

                object ns = outlookApplication.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null, outlookApplication, new object[] { "MAPI" });

                try
                {
                    // Each category becomes a group whose DisplayName is the category name;
                    // GetGroup later matches an appointment's first category against that name.
                    IEnumerable categoryEnumerator = (IEnumerable)ns.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, ns, new object[] { });

                    foreach (object category in categoryEnumerator)
                    {
                        Finkit.ManicTime.Plugins.Groups.Group group = getNewGroup();

                        // MapOutlookColorToColor throws ArgumentOutOfRangeException for values
                        // outside 0..25. That is not a COMException, so it is not caught here and
                        // leaves GetEvents.
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)category.GetType().InvokeMember("Color", System.Reflection.BindingFlags.GetProperty, null, category, new object[] { }));
                        group.DisplayName = category.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, category, new object[] { }).ToString();
                        group.DisplayKey = group.DisplayName;
                        group.SourceId = group.DisplayName;

                        outlookGroups.Add(group);
                    }

                    Marshal.ReleaseComObject(categoryEnumerator);
                }
                catch (COMException)
                {
                    // there are no categories
                }

                // A coarse filter on the client side: the range end keeps its time, so appointments
                // on its day before it stay. The precise overlap test is done per appointment below.
                string restrictString = "(([Start] < '" + to.ToString("g") + "') AND ('" + from.ToString("d") + "' < [End]))";
                foreach (OutlookCalendar outlookCalendar in outlookCalendars)
                {
                    // A null id means the user's own default calendar, folder 9. Otherwise the id
                    // is the folder's entry id from the folder listing.
                    object folder = outlookCalendar.OutlookCalendarId == null
                        ? ns.GetType().InvokeMember("GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod, null, ns, new object[] { 9 })
                        : session.GetType().InvokeMember("GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod, null, session, new object[] { outlookCalendar.OutlookCalendarId });

                    object items = folder.GetType().InvokeMember("Items", System.Reflection.BindingFlags.InvokeMethod, null, folder, null);

                    // A fresh root group for each calendar, used as the fallback for appointments
                    // whose first category matches no category group.
                    Finkit.ManicTime.Plugins.Groups.Group rootGroup = getNewGroup();
                    rootGroup.Color = outlookCalendar.Color;
                    rootGroup.DisplayName = outlookCalendar.Name;
                    rootGroup.DisplayKey = rootGroup.DisplayName;
                    rootGroup.SourceId = outlookCalendar.OutlookCalendarId;

                    // Replaces the previous calendar's root group, so GetGroup falls back to the
                    // calendar currently being read.
                    outlookGroups.SetDefaultGroup(rootGroup);

                    // Sort by Start and IncludeRecurrences are set before Restrict so that
                    // recurring meetings come back as separate occurrences in the restricted
                    // collection.
                    items.GetType().InvokeMember("Sort", System.Reflection.BindingFlags.InvokeMethod, null, items, new object[] { "[Start]", false });
                    items.GetType().InvokeMember("IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, null, items, new object[] { true });
                    object appointments = items.GetType().InvokeMember("Restrict", System.Reflection.BindingFlags.InvokeMethod, null, items, new object[] { restrictString });

                    object appointment = appointments.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, appointments, null);
                    // Subject groups for the non-category mode, keyed by lower-cased subject, so
                    // "Standup" and "standup" share the group made for whichever came first. The
                    // dictionary is rebuilt for each calendar, so equal subjects in two calendars
                    // get separate group objects.
                    Dictionary<string, Finkit.ManicTime.Plugins.Groups.Group> noCategoryGroups = new Dictionary<string, Finkit.ManicTime.Plugins.Groups.Group>();

                    while (appointment != null)
                    {
                        DateTime start = (DateTime)appointment.GetType().InvokeMember("Start", System.Reflection.BindingFlags.GetProperty, null, appointment, null);
                        DateTime end = (DateTime)appointment.GetType().InvokeMember("End", System.Reflection.BindingFlags.GetProperty, null, appointment, null);

                        bool allDayEvent = (bool)appointment.GetType().InvokeMember("AllDayEvent", System.Reflection.BindingFlags.GetProperty, null, appointment, null);
                        // && binds tighter than ||. Timed appointments need start <= to, end >=
                        // from and a positive length: with from 09:00 and to 17:00, one from 08:00
                        // to 10:00 passes and is clipped to 09:00–10:00 below. All-day events pass
                        // when FromUnshiftedDateTime of their start is not after
                        // from.AsStartDate(dayStartShift).
                        if (!allDayEvent && start <= to && end >= from && start < end || allDayEvent && DateTimeHelper.FromUnshiftedDateTime(start) <= from.AsStartDate(dayStartShift))
                        {
                            string subject = appointment.GetType().InvokeMember("Subject", System.Reflection.BindingFlags.GetProperty, null, appointment, null).ToString();
                            string location = appointment.GetType().InvokeMember("Location", System.Reflection.BindingFlags.GetProperty, null, appointment, null).ToString();
                            string organizer = appointment.GetType().InvokeMember("Organizer", System.Reflection.BindingFlags.GetProperty, null, appointment, null).ToString();
                            string entryId = appointment.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, appointment, null).ToString();
                            string body = appointment.GetType().InvokeMember("Body", System.Reflection.BindingFlags.GetProperty, null, appointment, null).ToString();

                            Activity result = getNewActivity();
                            // The Outlook entry id becomes the activity's source id.
                            result.SourceId = entryId;
                            // The organizer, when present, is added in parentheses: subject
                            // "Planning" with organizer "Team" gives "Planning (Team)".
                            result.DisplayName = subject + (!string.IsNullOrEmpty(organizer) ? $" ({organizer})" : "");

                            string categoriesText = appointment.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, appointment, null).ToString();
                            if (useCategories)
                            {
                                // Only the first semicolon-separated category decides the group.
                                // An empty category text or an unknown name yields this calendar's
                                // root group.
                                result.Group = outlookGroups.GetGroup(categoriesText);
                            }
                            else
                            {
                                string rootName = subject;
                                if (!noCategoryGroups.ContainsKey(rootName.ToLower()))
                                {
                                    Finkit.ManicTime.Plugins.Groups.Group group = getNewGroup();
                                    group.DisplayName = rootName;
                                    group.DisplayKey = group.DisplayName;
                                    group.Color = RandomColorGenerator.GetRandomColor(rootName);
                                    group.SourceId = rootName;
                                    noCategoryGroups.Add(rootName.ToLower(), group);
                                }
                                result.Group = noCategoryGroups[rootName.ToLower()];
                            }

                            // Location and body are combined. Both give "Location: X", a newline
                            // and the body; location alone gives "Location: X"; body alone gives
                            // the body; neither gives an empty string.
                            result.TooltipDescription = !string.IsNullOrEmpty(location) || !string.IsNullOrEmpty(body)
                                ? !string.IsNullOrEmpty(location)
                                    ? !string.IsNullOrEmpty(body) ? $"Location: {location}{Environment.NewLine}{body}" : $"Location: {location}"
                                    : body
                                : string.Empty;
                            // The combined text is saved first because the next two lines
                            // overwrite TooltipDescription with the formatted version.
                            string detailDescription = result.TooltipDescription;
                            result.DetailsDescription = result.DisplayName.GetPluginDetailsDescription(detailDescription);
                            result.TooltipDescription = result.DisplayName.GetPluginTooltipDescription(detailDescription);

                            // All-day events cover the whole requested range and are marked
                            // inactive rather than clipped to their own times.
                            if (allDayEvent)
                            {
                                result.StartTime = from;
                                result.EndTime = to;
                                result.IsActive = false;
                            }
                            else
                            {
                                // Timed events are clipped to the range: a start of 08:00 with
                                // from at 09:00 becomes 09:00, and the end is limited to to in the
                                // same way.
                                result.StartTime = from > start ? from : start;
                                result.EndTime = to < end ? to : end;
                            }

                            converted.Add(result);
                        }
                        // The current appointment is released before GetNext, so references to
                        // visited items are dropped as the loop moves on.
                        Marshal.ReleaseComObject(appointment);
                        appointment = appointments.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, appointments, null);
                    }

                    Marshal.ReleaseComObject(appointments);
                    Marshal.ReleaseComObject(items);
                    Marshal.ReleaseComObject(folder);
                }

                // The namespace and session are released only after every calendar is read,
                // because each loop pass uses both of them.
                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(session);

                return converted.ToArray();
            }
            finally
            {
                // Runs on success and on exceptions, so the Outlook reference is released on both
                // paths.
                if (outlookApplication != null)
                {
                    Marshal.ReleaseComObject(outlookApplication);
                }
            }
        }

        /// <summary>
        /// Lists calendar folders, starting from the session's top-level folders. It always creates
        /// an instance from the ProgID rather than attaching first as GetEvents does.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object outlookApplication = null;
            List<OutlookCalendarFolder> list = new List<OutlookCalendarFolder>();
            try
            {
                outlookApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                var ns = outlookApplication.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null, outlookApplication, new object[] { });
                var folders = ns.GetType().InvokeMember("Folders", System.Reflection.BindingFlags.GetProperty, null, ns, new object[] { });
                // Level 0 is the top-level folders; the empty parent path leaves their names
                // without a prefix.
                GetAllFolders(list, "", folders, 0);
                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(folders);
                return list;
            }
            finally
            {
                if (outlookApplication != null)
                {
                    Marshal.ReleaseComObject(outlookApplication);
                }
            }
        }

        /// <summary>
        /// Adds calendar folders to calendarFolders with paths such as "Store\Calendar\Sub". It
        /// descends into every folder at levels 0 and 1, but below that only into calendar folders,
        /// so a calendar under a non-calendar folder at level 2 is not reached.
        /// </summary>
        static void GetAllFolders(List<OutlookCalendarFolder> calendarFolders, string parentPath, object folders, int level)
        {
            var folder = folders.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, folders, null);
            while (folder != null)
            {
                try
                {
                    object itemType = folder.GetType().InvokeMember("DefaultItemType", System.Reflection.BindingFlags.GetProperty, null, folder, new object[] { });
                    object name = folder.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, folder, new object[] { });
                    // The code treats a folder as a calendar when its DefaultItemType equals 1.
                    bool isCalendar = (int)itemType == 1;
                    if (isCalendar)
                    {
                        // Top-level names stand alone; deeper ones get the parent path and a
                        // backslash in front. The entry id stored here is what GetEvents later
                        // passes to GetFolderFromID.
                        calendarFolders.Add(new OutlookCalendarFolder() { Name = string.IsNullOrEmpty(parentPath) ? name.ToString() : parentPath + "\\" + (name == null ? null : name.ToString()), Id = folder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, folder, new object[] { }).ToString() });
                    }

                    var subFolders = folder.GetType().InvokeMember("Folders", System.Reflection.BindingFlags.GetProperty, null, folder, new object[] { });
                    // The child path is built the same way as the listed name, so nested entries
                    // carry their full chain of parent names.
                    if (isCalendar || level <= 1)
                    {
                        GetAllFolders(calendarFolders, string.IsNullOrEmpty(parentPath) ? name.ToString() : parentPath + "\\" + (name == null ? null : name.ToString()), subFolders, level + 1);
                    }

                    Marshal.ReleaseComObject(subFolders);
                }
                catch (Exception ex)
                {
                    // An error on one folder is logged and skipped, and the walk goes on with its
                    // siblings.
                    ApplicationLog.WriteError(ex);
                }
                finally
                {
                    // The finally releases the folder and moves to the next one even after an
                    // error, so a failing folder cannot stall the loop.
                    Marshal.ReleaseComObject(folder);
                    folder = folders.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, folders, null);
                }
            }
        }
    }
}
