/*
 * Stand-in for the display host: user32 (EnumDisplayDevices), gdi32 (CreateDC, DeleteDC,
 * ExtEscape), the ADL library (atiadlxx.dll) and the display driver and GPU behind them.
 * It is not a reimplementation of any of them: it answers the calls that the library makes
 * from a machine description, a plain text file named by the environment variable
 * DEM_MACHINE and read anew at every call (format: stubs/machine.txt). The build compiles
 * this one file once and copies it under each DLL name the code imports.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ADL_OK 0
#define ADL_ERR (-1)

#define DISPDIAG_ESCAPE 0x7101              /* Gdi32APICI.DISPDIAG_ESCAPE */
#define ATIPRIVESC_QUERYCAPS 8              /* Gdi32APICI.ATIPRIV_ESC */
#define ATIPRIVESC_SETADAPTERSPEED 25
#define ESCAPE_GETDISPLAYCUSTOMIZEDMODE 0x200001 /* DemDriverLHDI */

#define MAX_ADAPTERS 32
#define MAX_MODES 128
#define TEXT_SIZE 256

typedef struct
{
    int display, height, width, refresh, baseHeight, baseWidth, flags, vacancy;
} Mode;

typedef struct
{
    char display[TEXT_SIZE], name[TEXT_SIZE], pnp[TEXT_SIZE], udid[TEXT_SIZE];
    char path[TEXT_SIZE], pathext[TEXT_SIZE];
    int bus, device, function, present, exist, active, primary, osindex;
    unsigned caps;
    int modeCount;
    Mode modes[MAX_MODES];
} Adapter;

typedef struct
{
    int count;
    Adapter adapters[MAX_ADAPTERS];
} Machine;

/* The records below match the C# declarations field for field. */
typedef struct
{
    int AdapterIndex;
    char UDID[256];
    int BusNumber, DriverNumber, FunctionNumber;
    char AdapterName[256], DisplayName[256];
    int Present, Exist;
    char DriverPath[256], DriverPathExt[256], PNPString[256];
    int OSDisplayIndex;
} ADLAdapterInfo;

typedef struct
{
    int AdapterIndex, CWDDECode, DeviceHandle, InputSize;
    void *InputData;
    int OutputSize;
    void *OutputData;
} ADLChannelPacket;

typedef struct
{
    uint32_t cb;
    char DeviceName[32], DeviceString[128];
    uint32_t StateFlags;
    char DeviceID[128], DeviceKey[128];
} DISPLAY_DEVICE;

typedef struct
{
    uint32_t ulSize, ulEscape32, ulIndex;
} CWDDECMD;

typedef void *(*AllocCallback)(int size);

static AllocCallback adlAlloc;

static char *trim(char *text)
{
    char *end;
    while (*text == ' ' || *text == '\t')
        text++;
    end = text + strlen(text);
    while (end > text && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
        *--end = '\0';
    return text;
}

static void copyText(char *target, size_t size, const char *text)
{
    snprintf(target, size, "%s", text);
}

/* Reads the machine file; returns 0, or -1 when it is missing or unreadable. */
static int readMachine(Machine *machine)
{
    const char *path = getenv("DEM_MACHINE");
    char line[1024];
    Adapter *adapter = NULL;
    FILE *file;

    memset(machine, 0, sizeof(*machine));
    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return -1;
    while (fgets(line, sizeof(line), file) != NULL)
    {
        char *key = trim(line), *value = strchr(key, '=');
        if (*key == '\0' || *key == '#')
            continue;
        if (strcmp(key, "adapter") == 0)
        {
            adapter = machine->count < MAX_ADAPTERS ? &machine->adapters[machine->count++] : NULL;
            continue;
        }
        if (adapter == NULL || value == NULL)
            continue;
        *value++ = '\0';
        key = trim(key);
        value = trim(value);
        if (strcmp(key, "display") == 0) copyText(adapter->display, TEXT_SIZE, value);
        else if (strcmp(key, "name") == 0) copyText(adapter->name, TEXT_SIZE, value);
        else if (strcmp(key, "pnp") == 0) copyText(adapter->pnp, TEXT_SIZE, value);
        else if (strcmp(key, "udid") == 0) copyText(adapter->udid, TEXT_SIZE, value);
        else if (strcmp(key, "path") == 0) copyText(adapter->path, TEXT_SIZE, value);
        else if (strcmp(key, "pathext") == 0) copyText(adapter->pathext, TEXT_SIZE, value);
        else if (strcmp(key, "bus") == 0) adapter->bus = atoi(value);
        else if (strcmp(key, "device") == 0) adapter->device = atoi(value);
        else if (strcmp(key, "function") == 0) adapter->function = atoi(value);
        else if (strcmp(key, "present") == 0) adapter->present = atoi(value);
        else if (strcmp(key, "exist") == 0) adapter->exist = atoi(value);
        else if (strcmp(key, "active") == 0) adapter->active = atoi(value);
        else if (strcmp(key, "primary") == 0) adapter->primary = atoi(value);
        else if (strcmp(key, "osindex") == 0) adapter->osindex = atoi(value);
        else if (strcmp(key, "caps") == 0) adapter->caps = (unsigned)strtoul(value, NULL, 0);
        else if (strcmp(key, "mode") == 0 && adapter->modeCount < MAX_MODES)
        {
            Mode *mode = &adapter->modes[adapter->modeCount];
            if (sscanf(value, "%d %d %d %d %d %d %d %d", &mode->display, &mode->height, &mode->width, &mode->refresh,
                       &mode->baseHeight, &mode->baseWidth, &mode->flags, &mode->vacancy) == 8)
                adapter->modeCount++;
        }
    }
    fclose(file);
    return 0;
}

/* Writes "speed = value" into the block of adapter index, in place of an earlier speed line. */
static int storeSpeed(int index, unsigned speed)
{
    const char *path = getenv("DEM_MACHINE");
    char line[1024], copy[1024], *text;
    size_t used = 0;
    long length;
    int block = -1, written = 0;
    FILE *file;

    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return -1;
    fseek(file, 0, SEEK_END);
    length = ftell(file);
    rewind(file);
    text = malloc((size_t)length + 64);
    while (text != NULL && fgets(line, sizeof(line), file) != NULL)
    {
        char *key = trim(strcpy(copy, line));
        if (strcmp(key, "adapter") == 0)
            block++;
        else if (block == index && strncmp(key, "speed", 5) == 0)
            continue;
        used += (size_t)sprintf(text + used, "%s%s", line, strchr(line, '\n') != NULL ? "" : "\n");
        if (block == index && strcmp(key, "adapter") == 0)
        {
            used += (size_t)sprintf(text + used, "speed = %u\n", speed);
            written = 1;
        }
    }
    fclose(file);
    if (written && (file = fopen(path, "w")) != NULL)
    {
        fwrite(text, 1, used, file);
        fclose(file);
    }
    else
        written = 0;
    free(text);
    return written ? 0 : -1;
}

/* The driver: answers one escape for adapter index of machine; 0 for success, non-zero for failure. */
static int driverEscape(const Machine *machine, int index, const void *input, int inputSize, void *output, int outputSize)
{
    CWDDECMD cmd;
    const Adapter *adapter;

    if (index < 0 || index >= machine->count || input == NULL || inputSize < (int)sizeof(cmd))
        return -1;
    adapter = &machine->adapters[index];
    memcpy(&cmd, input, sizeof(cmd));
    switch (cmd.ulEscape32)
    {
    case ATIPRIVESC_QUERYCAPS:
    {
        uint32_t caps[2] = {sizeof(caps), adapter->caps};
        if (outputSize < (int)sizeof(caps))
            return -1;
        memcpy(output, caps, sizeof(caps));
        return 0;
    }
    case ATIPRIVESC_SETADAPTERSPEED:
    {
        /* header, then ulSize, ulFlags, ForceToSetSpeed, ulAdapterSpeed */
        uint32_t speed[4];
        if (inputSize < (int)(sizeof(cmd) + sizeof(speed)))
            return -1;
        memcpy(speed, (const char *)input + sizeof(cmd), sizeof(speed));
        return storeSpeed(index, speed[3]);
    }
    case ESCAPE_GETDISPLAYCUSTOMIZEDMODE:
    {
        /* header (ulIndex = display), then ulModeIndex; the reply is DISPLAYCUSTOMIZEDMODE */
        uint32_t modeIndex, reply[8];
        int i, seen = 0;
        if (inputSize < (int)(sizeof(cmd) + sizeof(modeIndex)) || outputSize < (int)sizeof(reply))
            return -1;
        memcpy(&modeIndex, (const char *)input + sizeof(cmd), sizeof(modeIndex));
        for (i = 0; i < adapter->modeCount; i++)
        {
            const Mode *mode = &adapter->modes[i];
            if (mode->display != (int)cmd.ulIndex || seen++ != (int)modeIndex)
                continue;
            reply[0] = sizeof(reply);
            reply[1] = (uint32_t)mode->flags;
            reply[2] = (uint32_t)mode->baseHeight;
            reply[3] = (uint32_t)mode->baseWidth;
            reply[4] = (uint32_t)mode->height;
            reply[5] = (uint32_t)mode->width;
            reply[6] = (uint32_t)mode->refresh;
            reply[7] = (uint32_t)mode->vacancy;
            memcpy(output, reply, sizeof(reply));
            return 0;
        }
        return -1;
    }
    default:
        return -1;
    }
}

/* Index of the adapter whose display is name, or -1. */
static int findDisplay(const Machine *machine, const char *name)
{
    int i;
    for (i = 0; name != NULL && i < machine->count; i++)
        if (strcmp(machine->adapters[i].display, name) == 0)
            return i;
    return -1;
}

/* user32; .NET on Linux binds the plain names, with one-byte characters. */

int EnumDisplayDevices(const char *device, uint32_t devNum, DISPLAY_DEVICE *displayDevice, uint32_t flags)
{
    Machine machine;
    Adapter *adapter;

    (void)flags;
    if (device != NULL || readMachine(&machine) != 0 || devNum >= (uint32_t)machine.count)
        return 0;
    adapter = &machine.adapters[devNum];
    copyText(displayDevice->DeviceName, sizeof(displayDevice->DeviceName), adapter->display);
    copyText(displayDevice->DeviceString, sizeof(displayDevice->DeviceString), adapter->name);
    copyText(displayDevice->DeviceID, sizeof(displayDevice->DeviceID), adapter->pnp);
    copyText(displayDevice->DeviceKey, sizeof(displayDevice->DeviceKey), adapter->path);
    displayDevice->StateFlags = (adapter->active ? 0x1u : 0u) | (adapter->primary ? 0x4u : 0u);
    return 1;
}

/* gdi32: a device context is a copy of the display name, for a display the machine lists. */

void *CreateDC(const char *driver, const char *device, const char *output, const void *initData)
{
    Machine machine;
    const char *name = driver != NULL ? driver : device;

    (void)output;
    (void)initData;
    if (readMachine(&machine) != 0 || findDisplay(&machine, name) < 0)
        return NULL;
    return strdup(name);
}

int DeleteDC(void *hDC)
{
    free(hDC);
    return hDC != NULL;
}

int ExtEscape(void *hDC, int escape, int inputSize, const void *input, int outputSize, void *output)
{
    Machine machine;

    if (hDC == NULL || escape != DISPDIAG_ESCAPE || readMachine(&machine) != 0)
        return -1;
    return driverEscape(&machine, findDisplay(&machine, (const char *)hDC), input, inputSize, output, outputSize);
}

/* ADL */

int ADL_Main_Control_Create(AllocCallback callback, int enumConnectedAdapters)
{
    (void)enumConnectedAdapters;
    adlAlloc = callback;
    return callback != NULL ? ADL_OK : ADL_ERR;
}

int ADL_Main_Control_Refresh(void)
{
    Machine machine;
    return readMachine(&machine) == 0 ? ADL_OK : ADL_ERR;
}

int ADL_Adapter_NumberOfAdapters_Get(int *numAdapters)
{
    Machine machine;
    if (numAdapters == NULL || readMachine(&machine) != 0)
        return ADL_ERR;
    *numAdapters = machine.count;
    return ADL_OK;
}

int ADL_Adapter_AdapterInfoX2_Get(ADLAdapterInfo **info)
{
    Machine machine;
    int i;

    if (info == NULL)
        return ADL_ERR;
    *info = NULL;
    if (adlAlloc == NULL || readMachine(&machine) != 0)
        return ADL_ERR;
    *info = adlAlloc((int)sizeof(ADLAdapterInfo) * (machine.count > 0 ? machine.count : 1));
    if (*info == NULL)
        return ADL_ERR;
    memset(*info, 0, sizeof(ADLAdapterInfo) * (size_t)machine.count);
    for (i = 0; i < machine.count; i++)
    {
        const Adapter *adapter = &machine.adapters[i];
        ADLAdapterInfo *record = &(*info)[i];
        record->AdapterIndex = i;
        copyText(record->UDID, sizeof(record->UDID), adapter->udid);
        record->BusNumber = adapter->bus;
        record->DriverNumber = adapter->device;
        record->FunctionNumber = adapter->function;
        copyText(record->AdapterName, sizeof(record->AdapterName), adapter->name);
        copyText(record->DisplayName, sizeof(record->DisplayName), adapter->display);
        record->Present = adapter->present;
        record->Exist = adapter->exist;
        copyText(record->DriverPath, sizeof(record->DriverPath), adapter->path);
        copyText(record->DriverPathExt, sizeof(record->DriverPathExt), adapter->pathext);
        copyText(record->PNPString, sizeof(record->PNPString), adapter->pnp);
        record->OSDisplayIndex = adapter->osindex;
    }
    return ADL_OK;
}

int ADL_Send(ADLChannelPacket *packet)
{
    Machine machine;
    if (packet == NULL || readMachine(&machine) != 0)
        return ADL_ERR;
    packet->CWDDECode = driverEscape(&machine, packet->AdapterIndex, packet->InputData, packet->InputSize, packet->OutputData, packet->OutputSize);
    return ADL_OK;
}
