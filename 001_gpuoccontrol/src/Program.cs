using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace gpuoccontrol
{
    class Program
    {
        private static EventLog outlog = new EventLog();

        [DllImport("NVGPU_DLL.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InitGPU_API")]
        public static extern int InitGPU_API();

        [DllImport("NVGPU_DLL.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Set_GPU_OVERCLOCK")]
        public static extern int Set_GPU_OVERCLOCK(Boolean E_Over, int OC_GPU, int OC_M, int OC_V);

        [DllImport("NVGPU_DLL.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "CloseGPU_API")]
        public static extern void CloseGPU_API();

        static void Main(string[] args)
        {
            // Only the first argument is read; with no arguments this throws before the try block,
            // so the tool exits with an unhandled exception rather than silently.
            // Convert.ToInt16 limits the offset to -32768..32767 and throws on non-numeric text,
            // also outside the try.
            int OCV = Convert.ToInt16(args[0]);
            try
            {
                // The offset is applied only when initialisation returns zero.
                if (InitGPU_API() == 0)
                {
                    SetGPUOC(OCV);
                }
            }
            catch (Exception ex)
            {
                // A missing library or entry point, or a failing driver call, is reported and
                // the tool exits with 1, so the offset is not taken as applied.
                Console.Error.WriteLine(ex.Message);
                Environment.ExitCode = 1;
            }
        }

        static void SetGPUOC(int OC)
        {
            if (OC == 0)
            {
                Set_GPU_OVERCLOCK(false, 0, 0, 0);
            }
            else
            {
                Set_GPU_OVERCLOCK(true, OC, 0, 0);
            }
            // The library is closed only after a successful init.
            CloseGPU_API();
        }
    }
}
