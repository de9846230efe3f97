/* Stand-in for the vendor's GPU driver library NVGPU_DLL.dll: one simulated card, built as
 * libNVGPU_DLL.so so that Mono's DllImport("NVGPU_DLL.dll") finds it. It exports only the entry
 * points that gpuoccontrol and GPUOC_APP call. The applied core offset is kept between processes
 * in a state file: $NVGPU_STATE, or NVGPU_STATE.txt in the working directory. InitGPU_API returns
 * the code in $NVGPU_INIT when it is set; a non-zero code stands for a machine without the card. */
#include <stdio.h>
#include <stdlib.h>
#include <uchar.h>

static const char16_t gpu_name[] = u"Simulated GPU";
enum { BASE_CLOCK = 1200, BOOST_CLOCK = 1500, OVERCLOCK_MAX = 200 };

static const char *state_path(void)
{
    const char *path = getenv("NVGPU_STATE");
    return path ? path : "NVGPU_STATE.txt";
}

static int read_offset(void)
{
    int offset = 0;
    FILE *file = fopen(state_path(), "r");
    if (file) {
        if (fscanf(file, "%d", &offset) != 1)
            offset = 0;
        fclose(file);
    }
    return offset;
}

int InitGPU_API(void)
{
    const char *code = getenv("NVGPU_INIT");
    return code ? atoi(code) : 0;
}

void CloseGPU_API(void) {}

/* A C# bool arrives as a 4-byte int. */
int Set_GPU_OVERCLOCK(int E_Over, int OC_GPU, int OC_M, int OC_V)
{
    (void)OC_M;
    (void)OC_V;
    FILE *file = fopen(state_path(), "w");
    if (!file)
        return -1;
    fprintf(file, "%d\n", E_Over ? OC_GPU : 0);
    fclose(file);
    return 0;
}

const char16_t *Get_GPU_name(void) { return gpu_name; }
int Get_GPU_Base_Clock(void) { return BASE_CLOCK; }
int Get_GPU_Boost_Clock(void) { return BOOST_CLOCK; }
int Get_GPU_Overclock_Max(void) { return OVERCLOCK_MAX; }
int Get_GPU_Overclock_range(void) { return read_offset(); }
int Get_GPU_Graphics_Clock(void) { return BOOST_CLOCK + read_offset(); }
int Get_GPU_ALLInfo(void) { return 1; }
