/*
 * Reaches private methods of AutoUpdate and SingletonInformer through reflection and feeds them
 * files written into the test folders. The first test writes an update list with entries of
 * differing names and versions, then checks which entries are kept and which one is chosen as
 * newest. The second test writes the local news file and reads its triggers, then picks the
 * trigger for an occasion. It also checks that a news ID is skipped once its count in
 * ConfigReg.ini reaches the trigger's display limit.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using PhoneBrowseUI.Model.Entity;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.Utilities.NewsManager;
using ToolsHelper.RegisterInfo;

namespace PhoneBrowseUI.Tests;

/// <summary>The update check and the news pop-up: parsing what the updater downloaded, and choosing the news for an occasion.</summary>
public class UpdateNewsTests
{
    /// <summary>
    /// A misspelled name makes GetMethod return null, so the test fails with a
    /// NullReferenceException. Exceptions thrown inside the method arrive wrapped in a
    /// TargetInvocationException.
    /// </summary>
    private static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

    /// <summary>
    /// Builds one software entry with a single update and a single English log line carrying
    /// detail, so an assertion can tell which entry was chosen.
    /// </summary>
    private static string Update(string name, string version, string datetime, string detail) =>
        $"<software name=\"{name}\"><update datetime=\"{datetime}\"><name>{name}</name><version>{version}</version>" +
        "<release_date>2026-01-01</release_date><mustupdate>0</mustupdate><uri>http://localhost:8080/setup.exe</uri><remark>r</remark>" +
        $"<release_log><content language=\"en-US\" type=\"new\" display=\"true\">{detail}</content></release_log></update></software>";

    [Fact]
    public void TheNewestNewerUpdateOfThisProgramWins()
    {
        // The name is read the same way under the test runner, so entries built with it count as
        // updates of the running program.
        string me = SoftwareInfo.ProgramAppName;
        string file = Path.Combine(TestEnv.NewFolder("update"), "update.xml");
        // Expected outcome: 999.1 and 999.2 are kept, 0.0.1 is dropped, and OtherProgram is
        // dropped even though it has the highest version and the latest date.
        File.WriteAllText(file, "<root>" +
            Update(me, "999.1", "2026-02-01 10:00:00", "first") +
            Update(me, "999.2", "2026-03-01 10:00:00", "second") +
            Update(me, "0.0.1", "2026-04-01 10:00:00", "older") +
            Update("OtherProgram", "999.9", "2026-05-01 10:00:00", "other") + "</root>");
        AutoUpdate updater = AutoUpdate.getInstence();

        var list = (List<UpdateInfo>)Call(updater, "ParseUpdateXml", file);
        // GetlatestUpdate hands back its choice through a by-reference parameter. Invoke writes
        // that value back into args[1], which is why the array is kept in a variable.
        object[] args = { list, null };
        updater.GetType().GetMethod("GetlatestUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(updater, args);
        var newest = (UpdateInfo)args[1];

        Assert.Equal(2, list.Count);
        // 999.2 beats 999.1 both by version and by datetime, so this assertion cannot tell which
        // of the two decides.
        Assert.Equal(new System.Version("999.2"), newest.AppVersion);
        Assert.Equal("second", Assert.Single(newest.ReleaseLogList).Detail);
    }

    [Fact]
    public void NewsTriggersAreReadAndAShownEnoughNewsIsSkipped()
    {
        var software = SoftwareInfo.getInstence();
        var files = new NewsFileManager();
        // The newsinfo version and the lower-case software name match the values passed to
        // DownLoadXMlAnalyzeContent below, so this block is the one that gets read.
        File.WriteAllText(files.LocalNewsPath,
            $"<root><newsinfo version=\"{software.ProgramBaseInfo.AppVersion}\"><software name=\"{software.ProgramBaseInfo.AppName.ToString().ToLower()}\"><target name=\"main\">" +
            "<trigger name=\"OnStartup\"><newsid>n1</newsid><wait>5</wait><display>2</display><mode name=\"page\">" +
            "<item language=\"default\"><head>Hello</head><width>400</width><height>300</height><url>http://localhost:8080/n1.htm</url></item></mode></trigger>" +
            "<trigger name=\"OnConnected\"><newsid>n2</newsid><display>3</display><mode name=\"text\" /></trigger>" +
            "</target></software></newsinfo></root>");

        NewsInfor news = files.DownLoadXMlAnalyzeContent(software.ProgramBaseInfo.AppName.ToString().ToLower(), software.ProgramBaseInfo.AppVersion);

        Assert.Equal(2, news.TriggerDetailList.Count);
        var informer = SingletonInformer.CreateInstence();
        informer.TriggerList = news.TriggerDetailList;
        // OnStartup should give n1 with its page mode and its one item. OnExit has no trigger in
        // the file, so it gives null.
        var startup = (TriggerDetail)Call(informer, "QueryTriggerItem", TriggerOccasion.OnStartup);
        Assert.Equal("n1", startup.NewsId);
        Assert.Equal("page", startup.Mode);
        Assert.Equal("http://localhost:8080/n1.htm", Assert.Single(startup.AdDetailList).Url);
        Assert.Null(Call(informer, "QueryTriggerItem", TriggerOccasion.OnExit));

        // Shown counts are kept per news ID as keys in a section named after AppName.
        string ini = Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "calriVioConfig\\ConfigReg.ini");
        ToolsHelper.Tool.Win32API.WritePrivateProfileString(software.ProgramBaseInfo.AppName.ToString(), "n1", "1", ini);
        // With a display limit of 2, a count of 1 stays below the limit and the news is not
        // skipped. A count of 2 reaches the limit, so the news is skipped.
        Assert.False((bool)Call(informer, "CheckNewsIdIsSkip", startup));
        ToolsHelper.Tool.Win32API.WritePrivateProfileString(software.ProgramBaseInfo.AppName.ToString(), "n1", "2", ini);
        Assert.True((bool)Call(informer, "CheckNewsIdIsSkip", startup));
    }
}
