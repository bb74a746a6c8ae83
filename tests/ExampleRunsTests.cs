using gind_csharp_driver_examples_test_examples;
using stand_in;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The two example runs against the stand-in for the back-end servers. They leave listeners open on
// fixed ports, so this collection runs last (see LastCollectionOrderer).
[Collection(LastCollectionOrderer.Last)]
public class ExampleRunsTests
{
    /// <summary>
    /// Root is the nearest ancestor of the test output folder that holds gind.sln; the server files
    /// and the working directory of the second test are taken from it.
    /// </summary>
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "gind.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    public static IDisposable StartServer() => StubServer.Start(Path.Combine(Root, "stubs", "Server", "seed.json"), Path.Combine(Root, "unified_config.properties"));

    [Fact]
    public async Task AudeFloodingExampleRunsInExampleAude()
    {
        using var server = StartServer();
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        start.ArgumentList.Add("aude");
        using var example = Process.Start(start);
        // Standard error is drained alongside standard output so that neither pipe can fill and
        // stall the child; it is awaited only to go into the failure message.
        Task<string> errors = example.StandardError.ReadToEndAsync();
        // Reading standard output to its end lasts until the child closes it, and the wait is
        // bounded at three minutes.
        string output = await example.StandardOutput.ReadToEndAsync().WaitAsync(TimeSpan.FromMinutes(3));
        await example.WaitForExitAsync();
        Assert.True(output.Contains("Run result: True"), output + await errors);
        Assert.Contains("divergenceIndice = 0.", output);
        Assert.Contains("task achievedStatus   = achieved", output);
        Assert.Equal(0, example.ExitCode);
    }

    [Fact]
    public async Task WelvirelCrisisExampleRunsToItsEnd()
    {
        using var server = StartServer();
        string cwd = Environment.CurrentDirectory;
        // The working directory is process-wide, so it is switched to the root for the run and
        // restored in finally even when the run fails or times out.
        Environment.CurrentDirectory = Root;
        try
        {
            Assert.True(await new WELVIREL_PRIBENIA_Crisis_Example().run().WaitAsync(TimeSpan.FromMinutes(2)));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }
}

public class LastCollectionOrderer : ITestCollectionOrderer
{
    public const string Last = "zz leaves fixed ports open";

    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
    {
        // OrderBy on a bool puts false before true, so only the collection named Last moves to the
        // end; ThenBy then sorts each group by display name.
        return collections.OrderBy(c => c.DisplayName == Last).ThenBy(c => c.DisplayName);
    }
}
