/*
 * Writes a contacts plist, and optionally Lockdown.plist, into a device folder, connects it, and
 * drives Contact_Manager through open, query or change, and close, reading the result from its
 * AllPersionDic. Changes are checked by querying again with the same manager, so each change is
 * followed by a fresh read. One test reads the address book SQLite file instead, and another
 * checks that calls return when the device gives no reply.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalrivioPodLib;
using PhoneBrowseUI.MessageInformation;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace PhoneBrowseUI.Tests;

/// <summary>Contacts on the phone, through Contact_Manager as ContactViewModel calls it.</summary>
public class ContactManagerTests
{
    private const string Contact = "com.apple.contacts.Contact";
    private const string Phone = "com.apple.contacts.Phone Number";
    private const string Email = "com.apple.contacts.Email Address";
    private const string Entity = "com.apple.syncservices.RecordEntityName";

    /// <summary>
    /// People are keyed by contact id and entries by a three-part key; for example, "3/1/0" is a
    /// phone of contact 1, with 3 marking phones and 4 marking emails here. Each entry names its
    /// owner in its "contact" list and its kind under RecordEntityName.
    /// </summary>
    private static IPod Device(D lockdown = null)
    {
        string folder = TestEnv.NewDeviceFolder();
        TestEnv.WritePlist(Path.Combine(folder, "MobileSync", "com.apple.Contacts.plist"), new D
        {
            { "1", new D { { "first name", "Ann" }, { "last name", "Lee" }, { "job title", "Rear Admiral" }, { Entity, Contact } } },
            { "2", new D { { "first name", "Bob" }, { Entity, Contact } } },
            { "3/1/0", new D { { "value", "555 0100" }, { "type", "mobile" }, { "contact", TestEnv.L("1") }, { Entity, Phone } } },
            { "4/1/0", new D { { "value", "ann@example.org" }, { "type", "work" }, { "contact", TestEnv.L("1") }, { Entity, Email } } },
            { "3/2/0", new D { { "value", "555 0200" }, { "type", "home" }, { "contact", TestEnv.L("2") }, { Entity, Phone } } },
        });
        if (lockdown != null)
            TestEnv.WritePlist(Path.Combine(folder, "Lockdown.plist"), lockdown);
        return TestEnv.Connect(folder);
    }

    /// <summary>
    /// OpenMobileSync comes before the query and CloseMobileSync after it. AllPersionDic is the
    /// manager's own state and is read after the session ends.
    /// </summary>
    private static D Query(Contact_Manager manager)
    {
        manager.OpenMobileSync();
        manager.QueryAllContact();
        manager.CloseMobileSync();
        return manager.AllPersionDic;
    }

    private static D Fields(D person) => (D)person[Contact];

    private static D Person(D all, string firstName) =>
        all.Values.Cast<D>().Single(p => (string)Fields(p)["first name"] == firstName);

    /// <summary>
    /// Sorting makes the comparison independent of entry order. A contact without the entity gives
    /// an empty list, so Assert.Empty can check a removal.
    /// </summary>
    private static List<string> Values(D person, string entity) =>
        person.TryGetValue(entity, out object entries) ? ((D)entries).Values.Cast<D>().Select(e => (string)e["value"]).OrderBy(v => v).ToList() : new List<string>();

    [Fact]
    public void QueryGivesContactsWithTheirNumbersAndAddresses()
    {
        D all = Query(new Contact_Manager(Device()));

        Assert.Equal(2, all.Count);
        D ann = (D)all["1"];
        Assert.Equal("Lee", Fields(ann)["last name"]);
        Assert.Equal(new[] { "555 0100" }, Values(ann, Phone));
        Assert.Equal(new[] { "ann@example.org" }, Values(ann, Email));
        Assert.Equal(new[] { "555 0200" }, Values((D)all["2"], Phone));
    }

    [Fact]
    public void ImportedVcardContactIsAddedWithItsNumbers()
    {
        var manager = new Contact_Manager(Device());
        // Existing contacts are loaded first, and the dictionary built from the parsed card is
        // then inserted unchanged.
        Query(manager);
        string vcf = Path.Combine(TestEnv.NewFolder("vcf"), "c.vcf");
        File.WriteAllText(vcf, "BEGIN:VCARD\nN:Park;Cleo;;;\nTEL;TYPE=HOME:555 0300\nEMAIL:cleo@example.org\nEND:VCARD\n");
        var helper = new ContactHelper(vcf);
        D added = helper.BuildTopDic(helper.Read());

        manager.OpenMobileSync();
        manager.InsertContact(added);
        manager.CloseMobileSync();

        D all = Query(manager);
        // There are 3 contacts: Ann and Bob are kept, Cleo is added with her phone and email, and
        // Ann's phone is unchanged.
        Assert.Equal(3, all.Count);
        D cleo = Person(all, "Cleo");
        Assert.Equal(new[] { "555 0300" }, Values(cleo, Phone));
        Assert.Equal(new[] { "cleo@example.org" }, Values(cleo, Email));
        Assert.Equal(new[] { "555 0100" }, Values(Person(all, "Ann"), Phone));
    }

    [Fact]
    public void InsertRekeysEveryEntryOfTheNewContact()
    {
        var manager = new Contact_Manager(Device());
        Query(manager);
        // The new contact uses the key "7", and its phone, keyed "3/7/0", points back to "7".
        D added = new D
        {
            { "7", new D
                {
                    { Contact, new D { { "first name", "Dan" }, { Entity, Contact } } },
                    { Phone, new D { { "3/7/0", new D { { "value", "555 0400" }, { "type", "work" }, { "contact", TestEnv.L("7") }, { Entity, Phone } } } } },
                }
            },
        };

        manager.OpenMobileSync();
        manager.InsertContact(added);
        manager.CloseMobileSync();

        // InsertContact rewrites the passed dictionary in place. Its one key becomes a new key,
        // and the phone key is rebuilt around it, so "3/7/0" becomes "3/<new key>/0".
        string newKey = Assert.Single(added.Keys);
        var phone = (D)((D)added[newKey])[Phone];
        Assert.Equal("3/" + newKey + "/0", Assert.Single(phone.Keys));
        Assert.Equal(new[] { "555 0400" }, Values(Person(Query(manager), "Dan"), Phone));
    }

    [Fact]
    public void ModifyReplacesNamesAndNumbersAndDeleteRemovesTheContact()
    {
        var manager = new Contact_Manager(Device());
        D ann = (D)Query(manager)["1"];
        // The changed record names only first and last name plus one phone under the placeholder
        // key "n", and it has no email entity.
        D changed = new D
        {
            { "1", new D
                {
                    { Contact, new D { { "first name", "Anna" }, { "last name", "Lee" } } },
                    { Phone, new D { { "n", new D { { "value", "555 0111" }, { "type", "mobile" }, { "contact", TestEnv.L("1") }, { Entity, Phone } } } } },
                }
            },
        };

        manager.OpenMobileSync();
        manager.ModifyContact(changed, ann);
        manager.CloseMobileSync();
        Assert.Equal("Anna", Fields((D)changed["1"])["first name"]);

        D all = Query(manager);
        D anna = (D)all["1"];
        // After the change the expected result is the new first name, the job title kept from the
        // old record, the phone list replaced, the email gone and Bob untouched.
        Assert.Equal("Anna", Fields(anna)["first name"]);
        Assert.Equal("Rear Admiral", Fields(anna)["job title"]);
        Assert.Equal(new[] { "555 0111" }, Values(anna, Phone));
        Assert.Empty(Values(anna, Email));
        Assert.Equal(new[] { "555 0200" }, Values((D)all["2"], Phone));

        manager.OpenMobileSync();
        // DelContract takes a list of contact ids; after it only "1" remains.
        manager.DelContract(TestEnv.L("2"));
        manager.CloseMobileSync();

        Assert.Equal(new[] { "1" }, Query(manager).Keys);
    }

    [Fact]
    public void ReadsContactsFromTheAddressBookDatabaseOfTheFileRelay()
    {
        string folder = TestEnv.NewDeviceFolder();
        // The address book sits under Root/private/var/mobile/Library/AddressBook in the device
        // folder. GetContactSqlitePathFileRelay is called before the query and
        // CloseSqliteConnection after it.
        string db = Path.Combine(folder, "Root", "private", "var", "mobile", "Library", "AddressBook", "AddressBook.sqlitedb");
        Directory.CreateDirectory(Path.GetDirectoryName(db));
        File.WriteAllBytes(db, BackupFixture.Sqlite(
            "CREATE TABLE ABPerson(ROWID INTEGER PRIMARY KEY, First TEXT, Last TEXT, Middle TEXT, FirstPhonetic TEXT, MiddlePhonetic TEXT, LastPhonetic TEXT, Organization TEXT, Department TEXT, Note TEXT, Kind INTEGER, Birthday TEXT, JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT)",
            "CREATE TABLE ABMultiValueLabel(value TEXT)",
            "CREATE TABLE ABMultiValueEntryKey(value TEXT)",
            "CREATE TABLE ABMultiValue(UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT)",
            "CREATE TABLE ABMultiValueEntry(parent_id INTEGER, key INTEGER, value TEXT)",
            "INSERT INTO ABPerson(ROWID, First, Birthday) VALUES(1, 'Ann', '-284040000')",
            "INSERT INTO ABMultiValueLabel VALUES('_$!<Mobile>!$_'), ('_$!<Work>!$_')",
            "INSERT INTO ABMultiValueEntryKey VALUES('username'), ('service')",
            "INSERT INTO ABMultiValue VALUES(1, 1, 3, 0, NULL, '555 0100'), (2, 1, 13, 0, 2, NULL)",
            "INSERT INTO ABMultiValueEntry VALUES(2, 1, 'ann'), (2, 2, 'Chat')"));
        // In ABMultiValue, row 1 is property 3, a phone of person 1, with no label. Row 2 is
        // property 13 with label 2, and its username and service come from the ABMultiValueEntry
        // rows whose parent_id is 2.
        var manager = new Contact_Manager(TestEnv.Connect(folder));

        manager.GetContactSqlitePathFileRelay();
        D ann = manager.QueryPersionFromSqliteByContactID(1);
        manager.CloseSqliteConnection();

        Assert.Equal(1992, ((System.DateTime)Fields(ann)["birthday"]).Year);
        // A phone with no label is expected to get "other". Label 2 is the second
        // ABMultiValueLabel row, the Work label, so the IM entry keyed "13/1/0" gets "work"; the
        // keys follow property/record_id/identifier.
        Assert.Equal("other", ((D)((D)ann[Phone])["3/1/0"])["type"]);
        Assert.Equal("work", ((D)((D)ann["com.apple.contacts.IM"])["13/1/0"])["type"]);
    }

    /// <summary>Without a sync service every reply is null; each session must still end.</summary>
    [Fact]
    public void SessionsEndWhenTheDeviceGivesNoReply()
    {
        var manager = new Contact_Manager(Device());
        // None of these calls is preceded by OpenMobileSync. Each runs on a task with a
        // five-second limit, so a session that waits forever fails instead of stalling the run.
        var sessions = new System.Action[]
        {
            () => manager.InsertContact(new D()), () => manager.ModifyContact(new D(), new D()),
            () => manager.DelContract(TestEnv.L("1")), () => manager.ModifyContact(new D { { "1", new D() } }, "1"),
        };
        foreach (System.Action session in sessions)
            Assert.True(System.Threading.Tasks.Task.Run(session).Wait(5000));
    }

    [Fact]
    public void ContactsSyncedWithIcloudCannotBeManaged()
    {
        // A Contacts data_sync entry listing iCloud as a source makes CheckContactValid false; an
        // empty data_sync gives true.
        var icloud = new D { { "com.apple.mobile.data_sync", new D { { "Contacts", new D { { "AccountNames", TestEnv.L() }, { "Sources", TestEnv.L("iCloud") } } } } } };
        var local = new D { { "com.apple.mobile.data_sync", new D() } };

        Assert.False(new Contact_Manager(Device(icloud)).CheckContactValid());
        Assert.True(new Contact_Manager(Device(local)).CheckContactValid());
    }
}
