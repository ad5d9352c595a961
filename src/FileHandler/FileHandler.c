/* FileHandler.dll: converts an image file to the raw bytes that the OMAP ROM loads. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PT_LOAD 1

static unsigned char *image = NULL;
static unsigned int imageSize = 0;

static unsigned int ReadWord(const unsigned char *p)
{
    return p[0] | (p[1] << 8) | (p[2] << 16) | ((unsigned int)p[3] << 24);
}

static unsigned char *ReadFile(const char *fileName, unsigned int *size)
{
    FILE *file = fopen(fileName, "rb");
    unsigned char *data = NULL;
    long length;

    if (file == NULL)
        return NULL;
    if (fseek(file, 0, SEEK_END) == 0 && (length = ftell(file)) >= 0 && fseek(file, 0, SEEK_SET) == 0)
    {
        data = malloc(length + 1);
        if (data != NULL && fread(data, 1, length, file) != (size_t)length)
        {
            free(data);
            data = NULL;
        }
        *size = (unsigned int)length;
    }
    fclose(file);
    return data;
}

/* Each PT_LOAD segment's file bytes at its physical address, from the lowest. */
static unsigned int ElfToRaw(const unsigned char *data, unsigned int size)
{
    unsigned int phoff, phentsize, phnum, i, low = 0xFFFFFFFF, high = 0;

    if (size < 52 || memcmp(data, "\177ELF", 4) != 0 || data[4] != 1 || data[5] != 1)
        return 0;
    phoff = ReadWord(data + 28);
    phentsize = data[42] | (data[43] << 8);
    phnum = data[44] | (data[45] << 8);
    if (phentsize < 32 || phoff > size || phnum > (size - phoff) / phentsize)
        return 0;
    for (i = 0; i < phnum; i++)
    {
        const unsigned char *ph = data + phoff + i * phentsize;
        unsigned int offset = ReadWord(ph + 4), paddr = ReadWord(ph + 12), filesz = ReadWord(ph + 16);
        if (ReadWord(ph) != PT_LOAD || filesz == 0)
            continue;
        if (offset > size || filesz > size - offset)
            return 0;
        if (paddr < low)
            low = paddr;
        if (paddr + filesz > high)
            high = paddr + filesz;
    }
    if (high <= low || (image = calloc(high - low, 1)) == NULL)
        return 0;
    for (i = 0; i < phnum; i++)
    {
        const unsigned char *ph = data + phoff + i * phentsize;
        if (ReadWord(ph) == PT_LOAD && ReadWord(ph + 16) != 0)
            memcpy(image + ReadWord(ph + 12) - low, data + ReadWord(ph + 4), ReadWord(ph + 16));
    }
    return high - low;
}

static int HexDigit(char c)
{
    if (c >= '0' && c <= '9')
        return c - '0';
    if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
    if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
    return -1;
}

static int HexByte(const char *p)
{
    int high = HexDigit(p[0]), low;

    if (high < 0 || (low = HexDigit(p[1])) < 0)
        return -1;
    return high * 16 + low;
}

/* Reads the S1/S2/S3 records of text: on the first pass finds their lowest and highest
   addresses, on the second copies their data into image. Returns 0 on a bad record. */
static int ScanSRecords(const char *text, unsigned int *low, unsigned int *high)
{
    const char *line = text;

    while (*line != 0)
    {
        int count, address = 0, i, value;
        unsigned int start = 0;

        if (*line == '\r' || *line == '\n')
        {
            line++;
            continue;
        }
        if (line[0] != 'S' || (count = HexByte(line + 2)) < 0)
            return 0;
        if (line[1] >= '1' && line[1] <= '3')
            address = line[1] - '0' + 1;
        for (i = 0; i < count; i++)
        {
            if ((value = HexByte(line + 4 + 2 * i)) < 0)
                return 0;
            if (i < address)
                start = (start << 8) | value;
            else if (address > 0 && i < count - 1)
            {
                unsigned int at = start + i - address;
                if (image != NULL)
                    image[at - *low] = (unsigned char)value;
                else
                {
                    if (at < *low)
                        *low = at;
                    if (at + 1 > *high)
                        *high = at + 1;
                }
            }
        }
        line += 4 + 2 * count;
        while (*line != 0 && *line != '\n')
            line++;
    }
    return 1;
}

static unsigned int SRecordsToRaw(unsigned char *data, unsigned int size)
{
    unsigned int low = 0xFFFFFFFF, high = 0;

    data[size] = 0;
    if (strlen((char *)data) != size || !ScanSRecords((char *)data, &low, &high) || high <= low)
        return 0;
    if ((image = calloc(high - low, 1)) == NULL)
        return 0;
    ScanSRecords((char *)data, &low, &high);
    return high - low;
}

unsigned int GetImageSize(const char *fileName, unsigned int *size)
{
    unsigned int length = 0;
    unsigned char *data = ReadFile(fileName, &length);
    const char *extension = strrchr(fileName, '.');

    if (data == NULL)
        return 1;
    free(image);
    image = NULL;
    imageSize = 0;
    if (extension != NULL && (strcmp(extension, ".elf") == 0 || strcmp(extension, ".out") == 0))
        imageSize = ElfToRaw(data, length);
    else if (extension != NULL && strcmp(extension, ".m0") == 0)
        imageSize = SRecordsToRaw(data, length);
    else
    {
        image = data;
        imageSize = length;
        data = NULL;
    }
    free(data);
    *size = imageSize;
    return 0;
}

int ReadFileToBuffer(unsigned char *buffer, const char *fileName)
{
    (void)fileName;
    if (image == NULL)
        return 1;
    memcpy(buffer, image, imageSize);
    return 0;
}

int SaveBinFile(const char *fileName)
{
    FILE *file = fopen(fileName, "wb");
    int written;

    if (file == NULL)
        return 0;
    written = fwrite(image, 1, imageSize, file) == imageSize;
    return fclose(file) == 0 && written;
}
