/*
 * Launcher tests that build the main window and drive ControlMgr's singleton directly without
 * showing the form, so Load and its web and registry calls never run. The singleton outlives each
 * test. Start resets the app path and the country, but start and login types carry over unless a
 * test passes or sets them. Other tests cover VerCheck, ImgButton image states and the phone-code
 * request format.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AlleMex;
using Newtonsoft.Json.Linq;
using UserComponent;
using Xunit;

public class LauncherTests
{
    internal static string NewAppPath()
    {
        // Ends with '/' because ControlMgr appends file names directly to m_AppPath.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(dir + "update");
        return dir;
    }

    // The main window as Program.Main makes it, with the launcher working in a fresh folder.
    internal static global::AlleMex.AlleMex Start(params string[] args)
    {
        Program.m_AlleMex = new global::AlleMex.AlleMex(args);
        // Each test writes into its own folder, and the fixed country keeps login strings
        // predictable.
        ControlMgr.Instance.m_AppPath = NewAppPath();
        ControlMgr.Instance.m_CountryCode = "VN";
        return Program.m_AlleMex;
    }

    [Fact]
    public void VerCheckComparesTheMirrorsVersionsWithTheInstalledOnes()
    {
        Start();
        VerCheckMgr check = ControlMgr.Instance.m_VerCheckMgr;
        // No local check.ini exists yet, so FileNotFound comes before any comparison.
        Assert.Equal(CheckResult.FileNotFound, check.VerCheck("1.0.0\n1.0.1"));

        File.WriteAllText(ControlMgr.Instance.m_AppPath + "update/check.ini", "1.0.0\r\n1.0.1\r\n");
        Assert.Equal(CheckResult.Pass, check.VerCheck("1.0.0\n1.0.1"));
        Assert.Empty(check.m_AllUpdateVer);
        // Blank lines are skipped and the \r endings are trimmed, so only 1.0.2 and 1.0.3 count as
        // new.
        Assert.Equal(CheckResult.Update, check.VerCheck("1.0.0\n1.0.1\n1.0.2\n\n1.0.3"));
        Assert.Equal(new[] { "1.0.2", "1.0.3" }, check.m_AllUpdateVer);
    }

    [Fact]
    public void EditorWritesItsLoginFileAndClosesWithoutTheGame()
    {
        var window = Start("Editor");
        ControlMgr.Instance.SetLoginType(LoginType.Guest);
        ControlMgr.Instance.WriteLoginInfo("Guest");
        char split = (char)29;
        // TW_SERVER is the name of the default server type, and VN comes from Start. Editor writes
        // the HD file and closes the window without starting the game.
        Assert.Equal("TW_SERVER" + split + "Guest" + split + "Guest" + split + "VN",
            File.ReadAllText(ControlMgr.Instance.m_AppPath + "tempcommand2"));
        Assert.True(window.IsDisposed);
    }

    [Fact]
    public void ClassicWritesItsLoginFileAndStartsTheClassicGame()
    {
        // Beta is passed explicitly because an Editor start type left by another test would
        // otherwise stay on the singleton.
        var window = Start("Classic", "Beta");
        string run = ControlMgr.Instance.m_AppPath + "RentetiaGameClassic/classic/run/";
        Directory.CreateDirectory(run);
        // /bin/true copied as the game executable starts and exits at once, which is enough for
        // GameStart to record a process id.
        File.Copy("/bin/true", run + "MELREMEX.exe");
        string idFile = AppDomain.CurrentDomain.BaseDirectory + "/BelveDorID.log";
        // Deleted first, so its presence afterwards shows that GameStart launched a process.
        File.Delete(idFile);
        ControlMgr.Instance.SetLoginType(LoginType.Molo);
        ControlMgr.Instance.WriteLoginInfo("acc:pw");
        Assert.Equal("acc pw", File.ReadAllText(ControlMgr.Instance.m_AppPath + "RentetiaGameClassic/classic/tempcommand"));
        Assert.True(int.Parse(File.ReadAllText(idFile)) > 0);
        Assert.True(window.IsDisposed);
    }

    /// <summary>
    /// Exposes ImgButton's protected mouse handlers so the test can fire them without a real mouse.
    /// </summary>
    private sealed class Probe : ImgButton
    {
        public void MouseIn() { OnMouseEnter(EventArgs.Empty); }
        public void MouseOut() { OnMouseLeave(EventArgs.Empty); }
        public void Down() { OnMouseDown(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0)); }
        public void Up() { OnMouseUp(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0)); }
    }

    [Fact]
    public void ImgButtonImagesFollowTheMouseUntilDisabled()
    {
        var button = new Probe { NormalImg = new Bitmap(1, 1), HoverImg = new Bitmap(1, 1), PressedImg = new Bitmap(1, 1), DisableImg = new Bitmap(1, 1) };
        button.MouseIn();
        Assert.Same(button.HoverImg, button.Image);
        button.Down();
        Assert.Same(button.PressedImg, button.Image);
        button.Up();
        Assert.Same(button.HoverImg, button.Image);
        button.MouseOut();
        Assert.Same(button.NormalImg, button.Image);
        // After SetStatus(Disable), hovering keeps the disabled image and Enabled is false.
        button.SetStatus(BtnStatus.Disable);
        button.MouseIn();
        Assert.Same(button.DisableImg, button.Image);
        Assert.False(button.Enabled);
    }

    [Fact]
    public void PhoneCodeRequestIsEncryptedAndTheReplyParsed()
    {
        string post = CPhoneCodeMgr.GetCodeData("send", "0912345678", "1234", "secret");
        Assert.StartsWith("json=", post);
        // The request body is json= followed by URL-escaped JSON.
        JObject data = JObject.Parse(Uri.UnescapeDataString(post.Substring(5)));
        Assert.Equal("send", (string)data["action"]);
        Assert.Equal("1234", (string)data["code"]);
        DateTime date = DateTime.Parse((string)data["date"]);
        // DES with an IV built from the request's own date as HHmmssdd: eight ASCII bytes, one DES
        // block. The phone number and the password come back as Base64 cipher text.
        var des = new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes("KEY_HERE"), IV = Encoding.ASCII.GetBytes(date.ToString("HHmmssdd")) };
        Func<string, string> decrypt = text =>
        {
            byte[] bytes = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
        };
        Assert.Equal("0912345678", decrypt((string)data["aes"]));
        Assert.Equal("secret", decrypt((string)data["password"]));
        // A null password is sent as an empty string.
        Assert.Equal("", (string)JObject.Parse(Uri.UnescapeDataString(CPhoneCodeMgr.GetCodeData("send", "1", "2", null).Substring(5)))["password"]);

        // GetResult reads state and message from a JSON reply.
        CPhoneCodeMgr.PhoneCodeResult result = CPhoneCodeMgr.GetResult("{\"state\":\"1\",\"message\":\"ok\"}");
        Assert.Equal("1", result.state);
        Assert.Equal("ok", result.message);
    }
}
