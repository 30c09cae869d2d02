/*
 * These tests drive the note, calendar and bookmark managers against a device folder built on disk
 * for each test. Each folder holds a records plist under MobileSync and a Lockdown plist whose
 * data_sync entry feeds the iCloud checks. Each manager operation runs between its own
 * OpenMobileSync and CloseMobileSync calls. The query helpers return the dictionary that the query
 * call filled. Every write is checked by querying again in a fresh open/close cycle on the same
 * manager instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalrivioPodLib;
using PhoneBrowseUI.MessageInformation;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace PhoneBrowseUI.Tests;

/// <summary>Notes, calendar events and bookmarks on the phone, through their managers as the view models call them.</summary>
public class SyncManagerTests
{
    /// <summary>
    /// Every fixture record carries this key, with its entity type name as the value, for example
    /// com.apple.notes.Note.
    /// </summary>
    private const string Entity = "com.apple.syncservices.RecordEntityName";

    /// <summary>
    /// Writes the records to MobileSync/&lt;dataClass&gt;.plist in a new folder, then writes
    /// Lockdown.plist with dataSync under com.apple.mobile.data_sync, or an empty dictionary when
    /// dataSync is null. For example, "com.apple.Notes" gives MobileSync/com.apple.Notes.plist.
    /// </summary>
    private static IPod Device(string dataClass, D records, D dataSync = null)
    {
        string folder = TestEnv.NewDeviceFolder();
        TestEnv.WritePlist(Path.Combine(folder, "MobileSync", dataClass + ".plist"), records);
        TestEnv.WritePlist(Path.Combine(folder, "Lockdown.plist"), new D { { "com.apple.mobile.data_sync", dataSync ?? new D() } });
        return TestEnv.Connect(folder);
    }

    /// <summary>
    /// Builds a data_sync entry that lists iCloud in the class's AccountNames and leaves Sources
    /// empty; the iCloud test expects the check to return false for it.
    /// </summary>
    private static D ICloud(string dataClass) =>
        new D { { dataClass, new D { { "AccountNames", TestEnv.L("iCloud") }, { "Sources", TestEnv.L() } } } };

    /// <summary>
    /// The dates are fixed so that every seeded note is the same from run to run.
    /// </summary>
    private static D Note(string subject, string content) => new D
    {
        { "subject", subject }, { "content", content }, { "author", "me" }, { "contentType", "text/plain" },
        { "dateCreated", new DateTime(2020, 1, 1) }, { "dateModified", new DateTime(2020, 1, 2) }, { Entity, "com.apple.notes.Note" },
    };

    /// <summary>
    /// Runs one full read cycle (open, query, close) and returns the manager's note dictionary,
    /// keyed by record id.
    /// </summary>
    private static D QueryNotes(Note_Manager manager)
    {
        manager.OpenMobileSync();
        manager.QueryAllNotes();
        manager.CloseMobileSync();
        return manager.AllNotesDic;
    }

    /// <summary>
    /// Sorting the subjects keeps the assertions independent of dictionary order; for example,
    /// Note/1 and Note/2 give ["Ideas", "Shopping"].
    /// </summary>
    private static string[] Subjects(D notes) => notes.Values.Cast<D>().Select(n => (string)n["subject"]).OrderBy(s => s).ToArray();

    [Fact]
    public void NotesAreQueriedAddedEditedAndDeleted()
    {
        var manager = new Note_Manager(Device("com.apple.Notes", new D { { "Note/1", Note("Shopping", "milk") }, { "Note/2", Note("Ideas", "many") } }));

        Assert.Equal(new[] { "Ideas", "Shopping" }, Subjects(QueryNotes(manager)));

        // Each write gets its own open/close pair. Both insert overloads are used, the one taking
        // separate fields and the one taking a list, so the next query expects four subjects.
        manager.OpenMobileSync();
        manager.InsertNotes("Todo", "call", "me");
        manager.CloseMobileSync();
        manager.OpenMobileSync();
        manager.InsertNotes(new List<LibNotesInfor> { new LibNotesInfor { Subject = "Imported", Content = "text", Author = "me", ContentType = "text/plain" } });
        manager.CloseMobileSync();
        Assert.Equal(new[] { "Ideas", "Imported", "Shopping", "Todo" }, Subjects(QueryNotes(manager)));

        manager.OpenMobileSync();
        // The edit targets Note/1 by ID, and the query after it checks that the content and the
        // subject both changed under that same key.
        manager.ModifyNotes(new LibNotesInfor { ID = "Note/1", Subject = "Groceries", Content = "milk, eggs", CreateDate = "2020-01-01 00:00:00" });
        manager.CloseMobileSync();
        D notes = QueryNotes(manager);
        Assert.Equal("milk, eggs", ((D)notes["Note/1"])["content"]);
        Assert.Equal("Groceries", ((D)notes["Note/1"])["subject"]);

        manager.OpenMobileSync();
        // Deleting Note/2 ("Ideas") leaves the renamed note and the two inserted ones.
        manager.DelNotes(TestEnv.L("Note/2"));
        manager.CloseMobileSync();
        Assert.Equal(new[] { "Groceries", "Imported", "Todo" }, Subjects(QueryNotes(manager)));
    }

    [Fact]
    public void ICloudChecksOfNotesCalendarsAndBookmarks()
    {
        // There are two cases: iCloud in the Notes AccountNames must make the check false, and an
        // empty data_sync must make it true.
        foreach (var (dataSync, valid) in new[] { (ICloud("Notes"), false), (new D(), true) })
        {
            var notes = new Note_Manager(Device("com.apple.Notes", new D(), dataSync));
            notes.OpenMobileSync();
            Assert.Equal(valid, notes.CheckNotesValid());
            notes.CloseMobileSync();
        }
        // Here iCloud appears only in Sources, not in AccountNames, and the calendar check is
        // still expected to return false.
        var calendars = new Calendar_Manager(Device("com.apple.Calendars", new D(), new D { { "Calendars", new D { { "AccountNames", TestEnv.L() }, { "Sources", TestEnv.L("iCloud") } } } }));
        calendars.OpenMobileSync();
        Assert.False(calendars.CheckCalendarsValid());
        calendars.CloseMobileSync();
        var bookmarks = new Bookmark_Manager(Device("com.apple.Bookmarks", new D(), ICloud("Bookmarks")));
        bookmarks.OpenMobileSync();
        Assert.False(bookmarks.CheckBookmarksValid());
        bookmarks.CloseMobileSync();
    }

    /// <summary>
    /// The store holds two calendars, of which 1/1 has no events. Event 2/10 points to calendar
    /// 1/2, and alarm 4/5 and recurrence 5/19 both point to 2/10 through "owner".
    /// </summary>
    private static D CalendarStore() => new D
    {
        { "1/1", new D { { "title", "Empty" }, { Entity, "com.apple.calendars.Calendar" } } },
        { "1/2", new D { { "title", "Work" }, { Entity, "com.apple.calendars.Calendar" } } },
        { "2/10", new D
            {
                { "summary", "Review" }, { "description", "weekly" }, { "location", "Room 1" }, { "url", "" },
                { "start date", new DateTime(2021, 3, 1, 9, 0, 0) }, { "end date", new DateTime(2021, 3, 1, 10, 0, 0) },
                { "calendar", TestEnv.L("1/2") }, { Entity, "com.apple.calendars.Event" },
            }
        },
        { "4/5", new D { { "owner", TestEnv.L("2/10") }, { "triggerduration", -1800 }, { Entity, "com.apple.calendars.DisplayAlarm" } } },
        { "5/19", new D { { "owner", TestEnv.L("2/10") }, { "frequency", "weekly" }, { "interval", 2 }, { Entity, "com.apple.calendars.Recurrence" } } },
    };

    private static D QueryCalendars(Calendar_Manager manager)
    {
        manager.OpenMobileSync();
        manager.QueryAllCalendars();
        manager.CloseMobileSync();
        return manager.AllCalendarsDic;
    }

    /// <summary>
    /// A calendar's events sit under the event entity name. When that key is absent, as for 1/1, an
    /// empty dictionary is returned instead of a lookup failure.
    /// </summary>
    private static D Events(D calendars, string calendarId) =>
        ((D)calendars[calendarId]).TryGetValue("com.apple.calendars.Event", out object events) ? (D)events : new D();

    [Fact]
    public void CalendarEventsComeWithTheirAlarmAndRecurrence()
    {
        D store = CalendarStore();
        // This second event has no alarm or recurrence, which checks that child records attach
        // only to the event that owns them.
        store["2/11"] = new D { { "summary", "Lunch" }, { "calendar", TestEnv.L("1/2") }, { Entity, "com.apple.calendars.Event" } };
        D calendars = QueryCalendars(new Calendar_Manager(Device("com.apple.Calendars", store)));

        // Only calendar records appear as top-level keys; events, alarms and recurrences show up
        // nested beneath them.
        Assert.Equal(new[] { "1/1", "1/2" }, calendars.Keys.OrderBy(k => k));
        D review = (D)Events(calendars, "1/2")["2/10"];
        Assert.Equal("Review", review["summary"]);
        // The alarm is reached through the event's DisplayAlarm dictionary by its own id, 4/5, and
        // keeps its value of -1800.
        Assert.Equal(-1800, ((D)((D)review["com.apple.calendars.DisplayAlarm"])["4/5"])["triggerduration"]);
        Assert.Equal("weekly", ((D)((D)review["com.apple.calendars.Recurrence"])["5/19"])["frequency"]);
        Assert.DoesNotContain("com.apple.calendars.DisplayAlarm", ((D)Events(calendars, "1/2")["2/11"]).Keys);
    }

    [Fact]
    public void CalendarEventsAreEditedDeletedAndAdded()
    {
        var manager = new Calendar_Manager(Device("com.apple.Calendars", CalendarStore()));
        QueryCalendars(manager);

        manager.OpenMobileSync();
        // Only the summary and the location are asserted after this edit of event 2/10.
        manager.ModifyCalendar("Review 2", "biweekly", "http://example.org", "Room 2", "2/10");
        manager.CloseMobileSync();
        D review = (D)Events(QueryCalendars(manager), "1/2")["2/10"];
        Assert.Equal("Review 2", review["summary"]);
        Assert.Equal("Room 2", review["location"]);

        manager.OpenMobileSync();
        manager.DelCalendars(TestEnv.L("2/10"));
        manager.CloseMobileSync();
        // Once 2/10 is deleted, calendar 1/2 has no events, so Events returns an empty dictionary.
        Assert.Empty(Events(QueryCalendars(manager), "1/2"));

        manager.OpenMobileSync();
        // The new event is keyed 2/67 in calendar 1/2. The check reads Values.Single, not key
        // 2/67, so it holds whatever id the event is stored under, as long as it is the only
        // event.
        manager.InsertCalendars(new D { { "2/67", new D { { "summary", "add test" }, { "calendar", TestEnv.L("1/2") }, { "exception dates", TestEnv.L() }, { "start date", DateTime.UtcNow }, { "end date", DateTime.UtcNow }, { Entity, "com.apple.calendars.Event" } } } });
        manager.CloseMobileSync();
        Assert.Equal("add test", ((D)Events(QueryCalendars(manager), "1/2").Values.Single())["summary"]);
    }

    private static D QueryBookmarks(Bookmark_Manager manager)
    {
        manager.OpenMobileSync();
        manager.QueryAllBookmarks();
        manager.CloseMobileSync();
        return manager.AllBookmarksDic;
    }

    /// <summary>
    /// Single throws when no bookmark or more than one bookmark has the given name, so names in
    /// these fixtures must be unique.
    /// </summary>
    private static D Named(D bookmarks, string name) => bookmarks.Values.Cast<D>().Single(b => (string)b["name"] == name);

    [Fact]
    public void BookmarksAreQueriedAddedEditedAndDeleted()
    {
        // Folder F1 contains bookmark B1 through B1's parent list, and both have position 0.
        var manager = new Bookmark_Manager(Device("com.apple.Bookmarks", new D
        {
            { "F1", new D { { "name", "News" }, { "position", 0 }, { Entity, "com.apple.bookmarks.Folder" } } },
            { "B1", new D { { "name", "Paper" }, { "url", "http://paper.example" }, { "position", 0 }, { "parent", TestEnv.L("F1") }, { Entity, "com.apple.bookmarks.Bookmark" } } },
        }));
        D all = QueryBookmarks(manager);
        // The parent comes back as a List<object> of ids, which is cast to strings before
        // comparing.
        Assert.Equal(new[] { "F1" }, ((List<object>)Named(all, "Paper")["parent"]).Cast<string>());

        manager.OpenMobileSync();
        // The inserted bookmark's id is not known to the test, so it is found by name, and its
        // parent list must come back as F1.
        manager.InsertBookmark("Radio", "http://radio.example", new List<string> { "F1" }, false);
        manager.CloseMobileSync();
        manager.OpenMobileSync();
        // B1 is renamed to Daily with a new url; the url is checked by key B1, since its id stays
        // the same.
        manager.ModifyBookmark("Daily", "http://daily.example", "B1", false);
        manager.CloseMobileSync();
        all = QueryBookmarks(manager);
        Assert.Equal("http://radio.example", Named(all, "Radio")["url"]);
        Assert.Equal(new[] { "F1" }, ((List<object>)Named(all, "Radio")["parent"]).Cast<string>());
        Assert.Equal("http://daily.example", ((D)all["B1"])["url"]);

        manager.OpenMobileSync();
        // After the delete, B1 must be missing from the keys of a fresh query.
        manager.DelBookmarks(TestEnv.L("B1"));
        manager.CloseMobileSync();
        Assert.DoesNotContain("B1", QueryBookmarks(manager).Keys);
    }
}
