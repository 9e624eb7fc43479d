/*
 * Drives the launcher end to end against local services and a built game executable: each test
 * installs it into a fresh folder, works its forms through private fields and reflection-raised
 * clicks, and checks updating, each login path and the arguments the started game received. State
 * is shared through the ControlMgr.Instance singleton and the machine registry, which Install
 * resets before each test. The started game's process id is read from a file beside the test
 * binaries, its command line is read from /proc, and the process is then killed. The last test
 * runs the HTTP and FTP downloaders, with an in-process FTP server that can cut a transfer
 * halfway.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlleMex;
using Xunit;

// Runs the launcher against the stand-ins that stubs/servers.sh starts (the mirror, geo and sign-in
// services on 127.0.0.1, the game built in stubs/game/bin).
public class StandInTests
{
    /// <summary>
    /// Walks up from the test binaries until a folder holds the solution file; all fixture paths
    /// are built from it.
    /// </summary>
    private static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    private static readonly string Mirror = Root + "stubs/mirror/RentetiaGlobal/RentetiaVietnam/Release/Windows/MELREMEX/";
    private static readonly string IdFile = AppDomain.CurrentDomain.BaseDirectory + "/BelveDorID.log";
    /// <summary>
    /// The separator placed between the parts of the game's argument string.
    /// </summary>
    private static readonly char Split = (char)29;

    private static string FindRoot(string dir)
    {
        return File.Exists(Path.Combine(dir, "AlleMex.sln")) ? dir + "/" : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }

    private static void Pump(Func<bool> done)
    {
        // Runs the Windows Forms message queue up to 1500 times with 20 ms pauses, about thirty
        // seconds, so the form's event handlers can run, then fails the test if the condition
        // still does not hold.
        for (int i = 0; i < 1500 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    private static T Field<T>(object form, string name)
    {
        // Reads a private instance field; a wrong name makes GetField return null and the call
        // throw.
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private static void Click(Control control)
    {
        // Calls the protected Control.OnClick to raise Click on image buttons, while plain Buttons
        // are clicked with PerformClick.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
    }

    // The launcher in a fresh folder with the stand-in game installed, and no country cached yet.
    private static global::AlleMex.AlleMex Install(params string[] args)
    {
        var window = LauncherTests.Start(args);
        // Fixes the server type, clears the download flag, copies the game binary into the app
        // folder, blanks the cached country and deletes any old id file, so each test starts with
        // no country and no earlier game id.
        ControlMgr.Instance.SetSrvType(SrvType.TW_SERVER);
        ControlMgr.Instance.m_FileDownloading = false;
        File.Copy(Root + "stubs/game/bin/MELREMEX.exe", ControlMgr.Instance.m_AppPath + "MELREMEX.exe");
        Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\MCORP").SetValue("Country", "");
        File.Delete(IdFile);
        return window;
    }

    // The arguments that the started game got, read back from the system.
    private static string GameArguments()
    {
        int id = int.Parse(File.ReadAllText(IdFile));
        // Waits until the recorded process reports the game's name before its arguments are read.
        Pump(() => Process.GetProcessById(id).ProcessName == "MELREMEX");
        var game = Process.GetProcessById(id);
        try
        {
            // cmdline holds arguments separated by NUL bytes; skipping the first drops the program
            // path, and the rest are joined with spaces, so one argument containing a space reads
            // the same as two.
            return string.Join(" ", File.ReadAllText("/proc/" + game.Id + "/cmdline").Split('\0').Skip(1)).Trim();
        }
        finally
        {
            // Killing in finally stops the game even when reading its arguments fails.
            game.Kill();
        }
    }

    private static LoginForm ShowLogin()
    {
        // The country is resolved before the form is built, so the game arguments carry the code
        // from the geo service.
        ControlMgr.Instance.SetIPCountry();
        var login = new LoginForm();
        login.Show();
        return login;
    }

    [Fact]
    public void StartUpdatesFromTheMirrorAndEnablesTheStartButton()
    {
        var window = Install("Beta");
        string app = ControlMgr.Instance.m_AppPath;
        // An older local version string and placeholder file content ensure the update must bring
        // the mirror's copies.
        File.WriteAllText(app + "update/check.ini", "1.0.0\n");
        File.WriteAllText(app + "BelveDor.exe", "installed build");
        ControlMgr.Instance.m_UpdateFilesFinished = false;
        window.Show();
        var start = Field<UserComponent.ImgButton>(window, "StartBtn");
        // The Start button is enabled only once updating has finished.
        Pump(() => start.Enabled);

        Assert.Equal("VN", ControlMgr.Instance.m_CountryCode);
        Assert.Equal("3/3", Field<Label>(window, "FilesProgressLb").Text);
        Assert.Equal(File.ReadAllText(Mirror + "update/check.ini").Trim(), File.ReadAllText(app + "update/check.ini"));
        foreach (string file in Directory.GetFiles(Mirror + "data"))
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(app + "data/" + Path.GetFileName(file)));
        // The mirror's executable is stored locally under a .ds ending, and the local .exe is left
        // alone.
        Assert.Equal(File.ReadAllBytes(Mirror + "BelveDor.exe"), File.ReadAllBytes(app + "BelveDor.ds"));
        window.Close();
    }

    [Fact]
    public void GuestLoginStartsTheGameWithTheCountryFromTheGeoService()
    {
        var window = Install("Beta");
        var login = ShowLogin();
        // With "Beta" the server selector is hidden, and a guest login puts server type, login
        // type Guest, account Guest, then country and renderer flag, into the arguments.
        Assert.False(Field<ComboBox>(login, "SrvTypeCB").Visible);
        Click(Field<UserComponent.ImgButton>(login, "GuestBtn"));
        Assert.Equal("TW_SERVER" + Split + "Guest" + Split + "Guest" + Split + "VN -force-d3d11", GameArguments());
        // Starting the game disposes the main window.
        Assert.True(window.IsDisposed);
        login.Dispose();
    }

    [Fact]
    public void AccountLoginOnTheTestServerStartsTheGame()
    {
        var window = Install("IR");
        var login = ShowLogin();
        Assert.True(Field<TextBox>(login, "AccountInput").Visible);
        Field<TextBox>(login, "AccountInput").Text = "abc";
        Field<TextBox>(login, "PswInput").Text = "pw";
        Field<Button>(login, "OALoginBtn").PerformClick();
        // With "IR" the account fields are shown, and this login sends TW_TEST as the server and
        // the account and password, separated by a space, as the third part.
        Assert.Equal("TW_TEST" + Split + "OldAccount" + Split + "abc pw" + Split + "VN -force-d3d11", GameArguments());
        login.Dispose();
    }

    [Fact]
    public void MoloWebLoginOnTheFormalServerUsesTheSignInServicesAnswer()
    {
        var window = Install("IR");
        var login = ShowLogin();
        // Index 1 selects the formal server, which hides the account field.
        Field<ComboBox>(login, "SrvTypeCB").SelectedIndex = 1;
        Assert.False(Field<TextBox>(login, "AccountInput").Visible);
        Click(Field<UserComponent.ImgButton>(login, "MoloBtn"));
        // The sign-in service answers asynchronously, so the test waits for the game id to be
        // written.
        Pump(() => File.Exists(IdFile));
        string[] info = GameArguments().Split(Split);
        Assert.Equal(new[] { "TW_SERVER", "MoloWeb" }, info.Take(2));
        // The third part must be "moloweb:" followed by eight upper-case hex digits from the
        // sign-in service.
        Assert.Matches("^moloweb:[0-9A-F]{8}$", info[2]);
        Assert.Equal("VN -force-d3d11", info[3]);
        login.Dispose();
    }

    [Fact]
    public void LoginDataFromTheCommandLineStartsTheGameFromTheStartButton()
    {
        // An argument containing a colon is taken as login data, passed unchanged, with login type
        // Molo.
        var window = Install("user01:token");
        ControlMgr.Instance.m_UpdateFilesFinished = true;
        ControlMgr.Instance.SetIPCountry();
        var start = Field<UserComponent.ImgButton>(window, "StartBtn");
        // Updating is skipped through the flag, so the button's status is set by hand before the
        // click.
        start.SetStatus(UserComponent.BtnStatus.Normal);
        Click(start);
        Assert.Equal("TW_SERVER" + Split + "Molo" + Split + "user01:token" + Split + "VN -force-d3d11", GameArguments());
        // ControlMgr is shared, so the login data is cleared for later tests.
        ControlMgr.Instance.m_MoloData = string.Empty;
    }

    [Fact]
    public void TheLoginWindowsCloseButtonBringsBackTheMainWindow()
    {
        var window = Install("Editor");
        window.Show();
        var login = ShowLogin();
        window.Hide();
        login.Location = new System.Drawing.Point(30, 40);
        // Closing the login form disposes it and shows the main window again at the login form's
        // position.
        Field<Button>(login, "CloseBtn").PerformClick();
        Assert.True(login.IsDisposed);
        Assert.True(window.Visible);
        Assert.Equal(new System.Drawing.Point(30, 40), window.Location);
        window.Close();
    }
    [Fact]
    public void MoloAppLoginStartsTheInstalledApp()
    {
        var window = Install("Beta");
        string dir = ControlMgr.Instance.m_AppPath + "moLoApp";
        Directory.CreateDirectory(dir);
        File.Copy(Root + "stubs/game/bin/MELREMEX.exe", dir + "/moLoApp");
        // The uninstall entry gives the install folder and executable name; with it present, the
        // Molo button starts that app and sets login type Molo.
        var entry = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\moLo領航員");
        entry.SetValue("InstallLocation", dir);
        entry.SetValue("DisplayExe", "moLoApp");
        var login = ShowLogin();
        Click(Field<UserComponent.ImgButton>(login, "MoloBtn"));
        Assert.Equal(LoginType.Molo, ControlMgr.Instance.GetLoginType());
        Pump(() => Process.GetProcessesByName("moLoApp").Length > 0);
        foreach (Process app in Process.GetProcessesByName("moLoApp")) app.Kill();
        // The registry entry is removed so later tests see no installed app.
        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\moLo領航員");
    }
    [Fact]
    public void DownloadsFailOnAWrongMD5AndFallToTheNextMirror()
    {
        var downloader = new Downloader.WWWDownloader();
        // Nothing listens on port 1, so the downloader has to fall through to the next URL.
        downloader.AddUrlPath("http://127.0.0.1:1/");
        downloader.AddUrlPath("http://mirror01.game-mirror.example/RentetiaGlobal/RentetiaVietnam/Release/Windows/MELREMEX/");
        string path = LauncherTests.NewAppPath() + "notes.txt";
        string md5 = FileMgr.GetFileMD5(Mirror + "data/notes.txt");
        // An empty string means the download succeeded and its MD5 matched.
        Assert.Equal("", downloader.DownloadFileAsync("data/notes.txt", path, "notes.txt", md5));
        Assert.Equal(File.ReadAllBytes(Mirror + "data/notes.txt"), File.ReadAllBytes(path));
        // A lower-case copy of the hash must fail, so the hash comparison is exact.
        Assert.NotEqual("", downloader.DownloadFileAsync("data/notes.txt", path, "notes.txt", md5.ToLower()));
        Assert.NotEqual("", downloader.DownloadFile("data/notes.txt", path, "0" + md5.Substring(1)));

        // The FTP downloader: a mirror whose connection drops halfway leaves the file free for the next.
        var ftp = new Downloader.FTPDownloader();
        int port = ServeFtp(File.ReadAllBytes(Mirror + "data/notes.txt"));
        ftp.AddUrlPath("ftp://127.0.0.1:" + port + "/broken/");
        ftp.AddUrlPath("ftp://127.0.0.1:" + port + "/");
        // The file is deleted so that only a complete FTP download can restore it.
        File.Delete(path);
        // The first URL breaks off halfway, and the download must still succeed from the second.
        Assert.Equal("", ftp.DownloadFile("data/notes.txt", path, "notes.txt", md5));
        Assert.Equal(File.ReadAllBytes(Mirror + "data/notes.txt"), File.ReadAllBytes(path));
    }

    // An FTP mirror on 127.0.0.1 that serves one file at any path, and resets the connections halfway
    // through a download under broken/.
    private static int ServeFtp(byte[] data)
    {
        // Port 0 lets the system choose a free port, which is returned to the caller.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // A background thread does not keep the test process alive; sessions are served one at a
        // time.
        new Thread(() => { while (true) FtpSession(listener.AcceptTcpClient(), data); }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static void FtpSession(TcpClient client, byte[] data)
    {
        using (client)
        {
            var reader = new StreamReader(client.GetStream());
            // FTP replies end in CRLF and must be flushed at once, since the client waits for each
            // reply.
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            TcpListener passive = null;
            writer.WriteLine("220 ready");
            for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
            {
                if (line.StartsWith("SIZE")) writer.WriteLine("213 " + data.Length);
                else if (line.StartsWith("PASV"))
                {
                    passive = new TcpListener(IPAddress.Loopback, 0);
                    passive.Start();
                    int port = ((IPEndPoint)passive.LocalEndpoint).Port;
                    // The PASV reply gives the port as high and low bytes: port 50000 becomes
                    // 195,80 because 195 × 256 + 80 = 50000.
                    writer.WriteLine("227 Passive (127,0,0,1," + (port >> 8) + "," + (port & 255) + ")");
                }
                else if (line.StartsWith("RETR"))
                {
                    writer.WriteLine("150 sending");
                    bool broken = line.Contains("broken/");
                    using (Socket socket = passive.AcceptSocket())
                    {
                        // Under broken/ only half the bytes are sent.
                        socket.Send(data, broken ? data.Length / 2 : data.Length, SocketFlags.None);
                        // A zero linger time makes closing reset both the data and the control
                        // connections instead of ending them normally.
                        if (broken) socket.LingerState = client.LingerState = new LingerOption(true, 0);
                    }
                    passive.Stop();
                    // Returning disposes the client without sending 226, so the transfer is left
                    // incomplete.
                    if (broken) return;
                    writer.WriteLine("226 sent");
                }
                else writer.WriteLine(line.StartsWith("USER") ? "331 password" : line.StartsWith("PASS") ? "230 in" : line.StartsWith("PWD") ? "257 \"/\"" : "200 ok");
            }
        }
    }
}
