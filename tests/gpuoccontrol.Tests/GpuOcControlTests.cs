/*
 * Each test calls Run with one offset, then checks the exit code and the text left in the state
 * file. Run points LD_LIBRARY_PATH at stubs/NVGPU_DLL under the repository root, passes the state
 * path, and adds an NVGPU_INIT code when one is given. Dispose removes the file afterwards.
 */
using System.Diagnostics;
using Xunit;

namespace gpuoccontrol.Tests;

// Runs the built gpuoccontrol.exe under mono, as GPUOC_APP runs it, against the NVGPU_DLL
// stand-in, which keeps the applied offset in its own state file for each test.
public class GpuOcControlTests : IDisposable
{
    private readonly string _stateFile = Path.Combine(Path.GetTempPath(), "NVGPU_STATE_" + Guid.NewGuid() + ".txt");

    /// <summary>
    /// File.Delete does not throw on a missing file, which is the case after the init-failure test.
    /// </summary>
    public void Dispose() => File.Delete(_stateFile);

    private int Run(string offset, string? initCode = null)
    {
        string root = AppContext.BaseDirectory;
        // Walks up from the test output folder to the one holding GPUOC.slnx. If there is no such
        // folder, root becomes null at the filesystem root and Path.Combine throws.
        while (!File.Exists(Path.Combine(root, "GPUOC.slnx")))
        {
            root = Path.GetDirectoryName(root)!;
        }
        var info = new ProcessStartInfo("mono", new[] { Path.Combine(AppContext.BaseDirectory, "gpuoccontrol.exe"), offset });
        info.Environment["LD_LIBRARY_PATH"] = Path.Combine(root, "stubs", "NVGPU_DLL");
        info.Environment["NVGPU_STATE"] = _stateFile;
        if (initCode != null)
        {
            info.Environment["NVGPU_INIT"] = initCode;
        }
        using Process process = Process.Start(info)!;
        process.WaitForExit();
        return process.ExitCode;
    }

    [Fact]
    public void NonZeroOffsetIsAppliedWithOcOn()
    {
        Assert.Equal(0, Run("150"));
        Assert.Equal("150", File.ReadAllText(_stateFile).Trim());
    }

    [Fact]
    public void ZeroTurnsOcOff()
    {
        File.WriteAllText(_stateFile, "150");
        Assert.Equal(0, Run("0"));
        Assert.Equal("0", File.ReadAllText(_stateFile).Trim());
    }

    [Fact]
    public void NothingIsAppliedWhenInitFails()
    {
        Assert.Equal(0, Run("150", initCode: "1"));
        Assert.False(File.Exists(_stateFile));
    }
}
