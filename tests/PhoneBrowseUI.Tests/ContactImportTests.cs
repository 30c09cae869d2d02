/*
 * Writes vCard text to a file, parses it with ContactHelper.Read and turns the parsed contacts
 * into the nested dictionary that BuildTopDic produces for syncing. That dictionary maps a contact
 * key to entity dictionaries, and each phone entry points back to the key through its "contact"
 * list.
 */
using System.Collections.Generic;
using System.IO;
using PhoneBrowseUI.MessageInformation;

namespace PhoneBrowseUI.Tests;

/// <summary>The vCard import job: ContactViewModel.ImportMethod reads the file, then builds the sync dictionary.</summary>
public class ContactImportTests
{
    private static string WriteVcf(string text)
    {
        string path = Path.Combine(TestEnv.NewFolder("vcf"), "contacts.vcf");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void ReadsCardsAndBuildsTheSyncDictionary()
    {
        // There are two cards. Ann has FN and one phone, one email and one address; Bob has no FN
        // and a phone typed FAX,WORK.
        string path = WriteVcf(string.Join("\n",
            "BEGIN:VCARD", "VERSION:3.0", "FN:Ann Lee", "N:Lee;Ann;;;",
            "TEL;TYPE=CELL:+1 555 0100", "EMAIL;TYPE=WORK:ann@example.org",
            "ADR;TYPE=HOME:;;1 Main St;Town;ST;12345;US", "END:VCARD",
            "BEGIN:VCARD", "VERSION:3.0", "N:Stone;Bob;;;", "TEL;TYPE=FAX,WORK:555 0200", "END:VCARD"));
        ContactHelper helper = new ContactHelper(path);

        var list = helper.Read();

        Assert.Equal(2, list.Count);
        Assert.Equal("Ann", list[0].FirstName);
        Assert.Equal("Lee", list[0].LastName);
        Assert.Equal("+1 555 0100", list[0].PhoneNumberList[0].Number);
        // TYPE=CELL is expected to become "mobile", and the FAX,WORK pair to become "work fax".
        Assert.Equal("mobile", list[0].PhoneNumberList[0].Type);
        Assert.Equal("ann@example.org", list[0].EmailList[0].Email);
        Assert.Equal("Town", list[0].StreetAddressList[0].City);
        Assert.Equal("work fax", list[1].PhoneNumberList[0].Type);
        // With no FN line, the full name is expected to come from N, given name first: "Stone;Bob"
        // gives "Bob Stone".
        Assert.Equal("Bob Stone", list[1].FullName);

        Dictionary<string, object> dic = helper.BuildTopDic(list);

        Assert.Equal(2, dic.Count);
        var ann = (Dictionary<string, object>)dic.Values.First();
        var fields = (Dictionary<string, object>)ann["com.apple.contacts.Contact"];
        Assert.Equal("Ann", fields["first name"]);
        Assert.Equal("Lee", fields["last name"]);
        Assert.Contains("com.apple.contacts.Phone Number", ann.Keys);
        Assert.Contains("com.apple.contacts.Email Address", ann.Keys);
        Assert.Contains("com.apple.contacts.Street Address", ann.Keys);
        var phones = (Dictionary<string, object>)ann["com.apple.contacts.Phone Number"];
        var phone = (Dictionary<string, object>)Assert.Single(phones).Value;
        Assert.Equal("+1 555 0100", phone["value"]);
        Assert.Equal("mobile", phone["type"]);
        Assert.Equal(dic.Keys.First(), Assert.Single((List<object>)phone["contact"]).ToString());
    }

    [Fact]
    public void AnAddressWithoutSevenPartsIsDroppedAndAFileWithoutCardsGivesNothing()
    {
        // The ADR line has four parts, not seven, so the address is dropped and the list stays
        // null rather than empty, while the name still parses.
        var list = new ContactHelper(WriteVcf("BEGIN:VCARD\nN:Moe;Cy;;;\nADR:;;Street;Town\nEND:VCARD\n")).Read();
        Assert.Equal("Cy", Assert.Single(list).FirstName);
        Assert.Null(list[0].StreetAddressList);

        // Text with no BEGIN:VCARD gives null, not an empty list.
        Assert.Null(new ContactHelper(WriteVcf("just text\n")).Read());
    }
}
