/*
 * Builds sms.db files in the iOS 6 and later layout or in the iOS 5 layout, fills them with the
 * given rows, and connects a device whose Version decides which layout SMS_Manager reads. The
 * tests then check the chats that GetChat collects in Chatlist. Attachments are resolved against
 * the device's backup, so those tests also write a backup holding the attachment file and its
 * manifest. A new device and manager are built each time, and one test checks that a second device
 * does not reuse the first device's backup.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalrivioPodLib;
using PhoneBrowseUI.MessageInformation;

namespace PhoneBrowseUI.Tests;

/// <summary>Reading the SMS of a backup: SMSViewModel.Load builds SMS_Manager on the backup's sms.db and calls GetChat.</summary>
public class SmsTests
{
    /// <summary>
    /// The same GUID appears in the attachment row and in the path of the backed-up file.
    /// </summary>
    private const string Guid = "AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE";

    /// <summary>An iOS 6 and later sms.db: the tables the reader queries, then the given rows.</summary>
    private static byte[] Ios6Database(params string[] rows) => BackupFixture.Sqlite(new[] {
        "CREATE TABLE chat(ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, chat_identifier TEXT)",
        "CREATE TABLE handle(ROWID INTEGER PRIMARY KEY AUTOINCREMENT, id TEXT, service TEXT)",
        "CREATE TABLE message(ROWID INTEGER PRIMARY KEY AUTOINCREMENT, text TEXT, handle_id INTEGER NOT NULL DEFAULT 0, subject TEXT, date INTEGER NOT NULL DEFAULT 0, date_read INTEGER NOT NULL DEFAULT 0, is_delivered INTEGER NOT NULL DEFAULT 0, is_finished INTEGER NOT NULL DEFAULT 0, cache_has_attachments INTEGER NOT NULL DEFAULT 0, is_read INTEGER NOT NULL DEFAULT 0, is_sent INTEGER NOT NULL DEFAULT 0)",
        "CREATE TABLE chat_message_join(chat_id INTEGER, message_id INTEGER)",
        "CREATE TABLE chat_handle_join(chat_id INTEGER, handle_id INTEGER)",
        "CREATE TABLE attachment(ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER NOT NULL DEFAULT 0, is_outgoing INTEGER NOT NULL DEFAULT 0)",
        "CREATE TABLE message_attachment_join(message_id INTEGER, attachment_id INTEGER)"
    }.Concat(rows).ToArray());

    [Fact]
    public void ReadsIos6ChatsWithMessagesBothWaysAndAnAttachmentFromTheBackup()
    {
        // Version 10.3 selects the iOS 6 and later layout.
        IPod ipod = TestEnv.Connect(TestEnv.NewDeviceFolder(new Dictionary<string, object> { { "Version", "10.3" } }));
        var backup = new BackupFixture(ipod.DeviceInfo.SerialNumberForHashing);
        backup.Dir("HomeDomain", "").Dir("MediaDomain", "");
        // The attachment file goes into MediaDomain at the path that the attachment row's filename
        // gives after "~/".
        backup.File("MediaDomain", "Library/SMS/Attachments/ab/12/" + Guid + "/photo.jpg", BackupFixture.Text("jpeg"));
        // The sms.db is stored in the backup itself, and the path File returns is what SMS_Manager
        // opens. Chat 1 holds messages 1 and 2 on handle 1: message 1 is read and message 2 is
        // sent. Chat 2 holds message 3, whose cache_has_attachments is 1 and which
        // message_attachment_join links to attachment 1.
        string smsDb = backup.File("HomeDomain", "Library/SMS/sms.db", Ios6Database(
            "INSERT INTO chat VALUES(1,'SMS;-;+15550100','+15550100'),(2,'SMS;-;+15550200','+15550200')",
            "INSERT INTO handle VALUES(1,'+15550100','SMS'),(2,'+15550200','SMS')",
            "INSERT INTO message VALUES(1,'hi there',1,NULL,400000000,400000100,1,1,0,1,0)",
            "INSERT INTO message VALUES(2,'hello back',1,NULL,400000200,0,1,1,0,0,1)",
            "INSERT INTO message VALUES(3,'￼',2,NULL,400000300,0,1,1,1,1,0)",
            "INSERT INTO chat_message_join VALUES(1,1),(1,2),(2,3)",
            "INSERT INTO chat_handle_join VALUES(1,1),(2,2)",
            "INSERT INTO attachment VALUES(1,'" + Guid + "',NULL,NULL,'~/Library/SMS/Attachments/ab/12/" + Guid + "/photo.jpg','public.jpeg','image/jpeg',5,0)",
            "INSERT INTO message_attachment_join VALUES(3,1)"));
        backup.WriteManifest();

        var manager = new SMS_Manager(ipod, smsDb);
        manager.GetChat();

        Assert.Equal(new[] { "+15550100", "+15550200" }, manager.Chatlist.Select(c => c.ChatIdentifier));
        var first = manager.Chatlist[0].MsgModelList;
        Assert.Equal(new[] { "hi there", "hello back" }, first.Select(m => m.MsgText));
        Assert.True(first[0].IsRead);
        Assert.True(first[1].IsSent);
        // The date is seconds since 2001-01-01 UTC, shown in local time; for example, 400000000 is
        // 2013-09-04 15:06:40 UTC before conversion.
        Assert.Equal(CalrivioPodLib.Parsers.Helpers.GetDateTimeFromTimeStamp2001(400000000).ToString("yyyy-MM-dd HH:mm:ss"), first[0].MsgDateText);
        var attachment = Assert.Single(manager.Chatlist[1].MsgModelList[0].AttachmentList);
        var detail = Assert.Single(attachment.AttachDetailList);
        Assert.Equal("photo.jpg", detail.FileName);
        // The file at BackUpFilePath holds the content written into the backup, which shows the
        // attachment was resolved to the backed-up copy.
        Assert.Equal("jpeg", File.ReadAllText(detail.BackUpFilePath));
    }

    [Fact]
    public void Ios6ChatsTakeTheirContactThroughTheChatHandleJoin()
    {
        IPod ipod = TestEnv.Connect(TestEnv.NewDeviceFolder(new Dictionary<string, object> { { "Version", "7.1" } }));
        string smsDb = Path.Combine(TestEnv.NewFolder("sms6"), "sms.db");
        // Chat 1 is joined to handle 2 and chat 2 to handle 1, so taking the handle whose ROWID
        // equals the chat's own would give the wrong pairs. The chats are expected to be listed
        // even though they have no messages and no backup is written.
        File.WriteAllBytes(smsDb, Ios6Database(
            "INSERT INTO chat VALUES(1,'SMS;-;+15550100','+15550100'),(2,'iMessage;-;pal@example.org','pal@example.org')",
            "INSERT INTO handle VALUES(1,'pal@example.org','iMessage'),(2,'+15550100','SMS')",
            "INSERT INTO chat_handle_join VALUES(1,2),(2,1)"));

        var manager = new SMS_Manager(ipod, smsDb);
        manager.GetChat();

        Assert.Equal(new[] { "+15550100", "pal@example.org" }, manager.Chatlist.Select(c => c.HandleId));
        Assert.Equal(new[] { "SMS", "iMessage" }, manager.Chatlist.Select(c => c.HandleService));
    }

    [Fact]
    public void AttachmentsOfASecondDeviceAreMatchedAgainstItsOwnBackup()
    {
        // Each pass connects a new device with its own backup and GUID, and the backed-up file
        // holds that GUID as text. The read-back content therefore shows which backup the
        // attachment came from, and the second pass fails if the first device's backup is still
        // used.
        foreach (string guid in new[] { "11111111-2222-3333-4444-555555555555", "66666666-7777-8888-9999-AAAAAAAAAAAA" })
        {
            IPod ipod = TestEnv.Connect(TestEnv.NewDeviceFolder(new Dictionary<string, object> { { "Version", "9.0" } }));
            var backup = new BackupFixture(ipod.DeviceInfo.SerialNumberForHashing);
            backup.Dir("MediaDomain", "");
            backup.File("MediaDomain", "Library/SMS/Attachments/cd/34/" + guid + "/clip.mov", BackupFixture.Text(guid));
            string smsDb = Path.Combine(TestEnv.NewFolder("sms6"), "sms.db");
            File.WriteAllBytes(smsDb, Ios6Database(
                "INSERT INTO chat VALUES(1,'SMS;-;+15550100','+15550100')",
                "INSERT INTO handle VALUES(1,'+15550100','SMS')",
                "INSERT INTO chat_handle_join VALUES(1,1)",
                "INSERT INTO message VALUES(1,'￼',1,NULL,400000300,0,1,1,1,1,0)",
                "INSERT INTO chat_message_join VALUES(1,1)",
                "INSERT INTO attachment VALUES(1,'" + guid + "',0,0,'~/Library/SMS/Attachments/cd/34/" + guid + "/clip.mov','public.movie','video/quicktime',5,0)",
                "INSERT INTO message_attachment_join VALUES(1,1)"));
            backup.WriteManifest();

            var manager = new SMS_Manager(ipod, smsDb);
            manager.GetChat();

            var attachment = Assert.Single(manager.Chatlist[0].MsgModelList[0].AttachmentList);
            Assert.Equal(guid, File.ReadAllText(Assert.Single(attachment.AttachDetailList).BackUpFilePath));
        }
    }

    [Fact]
    public void ReadsTheIos5LayoutWhenTheDeviceRunsIos5()
    {
        // Version 5.1.1 selects the iOS 5 layout, with chats in madrid_chat and read and delivery
        // dates in madrid columns of message.
        IPod ipod = TestEnv.Connect(TestEnv.NewDeviceFolder(new Dictionary<string, object> { { "Version", "5.1.1" } }));
        string smsDb = Path.Combine(TestEnv.NewFolder("sms5"), "sms.db");
        File.WriteAllBytes(smsDb, BackupFixture.Sqlite(
            "CREATE TABLE madrid_chat(ROWID INTEGER PRIMARY KEY AUTOINCREMENT, chat_identifier TEXT, service_name TEXT)",
            "CREATE TABLE message(ROWID INTEGER PRIMARY KEY AUTOINCREMENT, text TEXT, subject TEXT, date INTEGER NOT NULL DEFAULT 0, madrid_date_read INTEGER NOT NULL DEFAULT 0, madrid_date_delivered INTEGER NOT NULL DEFAULT 0, madrid_attachmentInfo BLOB, madrid_handle TEXT)",
            "INSERT INTO madrid_chat VALUES(1,'friend@example.org','iMessage')",
            "INSERT INTO message VALUES(1,'sent one',NULL,300000000,0,300000010,NULL,'friend@example.org')",
            "INSERT INTO message VALUES(2,'got one',NULL,300000100,300000110,0,NULL,'friend@example.org')"));

        var manager = new SMS_Manager(ipod, smsDb);
        manager.GetChat();

        var chat = Assert.Single(manager.Chatlist);
        // The service is expected to come from service_name in madrid_chat.
        Assert.Equal("iMessage", chat.HandleService);
        // "sent one" has a delivery date and no read date, while "got one" has a read date and no
        // delivery date. The first is expected to count as sent and the second as read.
        Assert.True(chat.MsgModelList.Single(m => m.MsgText == "sent one").IsSent);
        Assert.True(chat.MsgModelList.Single(m => m.MsgText == "got one").IsRead);
    }

    [Fact]
    public void AMissingDatabaseGivesNoChats()
    {
        IPod ipod = TestEnv.Connect(TestEnv.NewDeviceFolder());
        // The path under Root/none is never created. GetChat is expected to leave Chatlist empty,
        // not null, and not to throw.
        var manager = new SMS_Manager(ipod, Path.Combine(TestEnv.Root, "none", "sms.db"));
        manager.GetChat();
        Assert.Empty(manager.Chatlist);
    }
}
