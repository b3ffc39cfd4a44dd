// Stand-in for the Pulsar ERP application: records that it started, and from where, in started.txt beside itself, stays up 5 s.
var exe = Environment.ProcessPath ?? AppContext.BaseDirectory;
File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe)!, "started.txt"),
    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} PulsarErp started: {exe} (folder {Path.GetDirectoryName(exe)}, working dir {Environment.CurrentDirectory}, args [{string.Join(" ", args)}]){Environment.NewLine}");
Thread.Sleep(5000);
