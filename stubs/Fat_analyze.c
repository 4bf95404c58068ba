/* Stand-in for the native Fat_analyze.dll that FileAnalyzeVS802 calls, which cannot be had here.
 * It reads FAT12, FAT16 and FAT32 volumes from a copy of the disk image handed to Fatfs_Lib_Init
 * and exports the eight functions that FileAnalyzeVS802 imports, returning FRESULT codes.
 * Built with gcc into libFat_analyze.so by src/VS802_Update.csproj. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { FR_OK = 0, FR_DISK_ERR = 1, FR_INT_ERR = 2, FR_NO_FILE = 4, FR_NO_PATH = 5,
       FR_INVALID_NAME = 6, FR_INVALID_OBJECT = 9, FR_INVALID_DRIVE = 11,
       FR_NOT_ENABLED = 12, FR_NO_FILESYSTEM = 13 };

typedef struct {
    int fs_type;                    /* 0: not mounted, else 12, 16 or 32 */
    uint32_t csize;                 /* bytes per cluster */
    uint32_t n_rootdir;             /* root entries (FAT12/16) */
    uint32_t rootclst;              /* root cluster (FAT32) */
    uint32_t n_clst;                /* number of clusters */
    uint64_t fatbase, dirbase, database; /* byte offsets in the image */
} VOLUME;

typedef struct { VOLUME *vol; uint32_t clst, idx; int open; } DIRSTATE;
typedef struct { VOLUME *vol; uint32_t clst, size, pos; int open; } FILESTATE;

static uint8_t *image;
static uint32_t image_len;
static uint8_t partition_copy[396];
static VOLUME volumes[10];
static DIRSTATE dir;
static FILESTATE file;

static uint8_t *at(uint64_t off, uint32_t len)
{
    return (image && off + len <= image_len) ? image + off : NULL;
}

static uint32_t le16(const uint8_t *p) { return p[0] | p[1] << 8; }
static uint32_t le32(const uint8_t *p) { return le16(p) | le16(p + 2) << 16; }

int Fatfs_Lib_Init(const uint8_t *fatfs, uint32_t len, const uint8_t *partition)
{
    free(image);
    image = malloc(len ? len : 1);
    if (!image) { image_len = 0; return FR_INT_ERR; }
    memcpy(image, fatfs, len);
    image_len = len;
    memcpy(partition_copy, partition, sizeof partition_copy);
    memset(volumes, 0, sizeof volumes);
    memset(&dir, 0, sizeof dir);
    memset(&file, 0, sizeof file);
    return FR_OK;
}

/* "N:" at the start of a path gives drive N; *rest is set past it. */
static VOLUME *drive_of(const char *path, const char **rest)
{
    if (!path || path[0] < '0' || path[0] > '9' || path[1] != ':') return NULL;
    *rest = path + 2;
    return &volumes[path[0] - '0'];
}

static int is_fat_boot_sector(const uint8_t *b)
{
    uint32_t bps = le16(b + 11);
    return b[510] == 0x55 && b[511] == 0xAA && (b[0] == 0xEB || b[0] == 0xE9)
        && (bps == 512 || bps == 1024 || bps == 2048 || bps == 4096) && b[13] && b[16];
}

int f_mount(const char *path)
{
    const char *rest;
    VOLUME *v = drive_of(path, &rest);
    uint8_t *b = at(0, 512);
    uint64_t base = 0;
    if (!v) return FR_INVALID_DRIVE;
    memset(v, 0, sizeof *v);
    if (!b) return FR_DISK_ERR;
    if (is_fat_boot_sector(b)) {
        if (v != volumes) return FR_NO_FILESYSTEM;
    } else {
        const uint8_t *entry = b + 446 + 16 * (v - volumes);
        if (v - volumes > 3 || b[510] != 0x55 || b[511] != 0xAA || !entry[4]) return FR_NO_FILESYSTEM;
        base = (uint64_t)le32(entry + 8) * 512;
        if (!(b = at(base, 512)) || !is_fat_boot_sector(b)) return FR_NO_FILESYSTEM;
    }
    uint32_t bps = le16(b + 11), rsvd = le16(b + 14), nfats = b[16];
    uint32_t fatsz = le16(b + 22) ? le16(b + 22) : le32(b + 36);
    uint32_t totsec = le16(b + 19) ? le16(b + 19) : le32(b + 32);
    v->n_rootdir = le16(b + 17);
    uint32_t rootsec = (v->n_rootdir * 32 + bps - 1) / bps;
    uint32_t meta = rsvd + nfats * fatsz + rootsec;
    if (!fatsz || totsec <= meta) return FR_NO_FILESYSTEM;
    v->csize = bps * b[13];
    v->n_clst = (totsec - meta) / b[13];
    v->fatbase = base + (uint64_t)rsvd * bps;
    v->dirbase = v->fatbase + (uint64_t)nfats * fatsz * bps;
    v->database = v->dirbase + (uint64_t)rootsec * bps;
    v->rootclst = le32(b + 44);
    v->fs_type = v->n_clst < 4085 ? 12 : v->n_clst < 65525 ? 16 : 32;
    return FR_OK;
}

/* The next cluster of a chain, or 0 at its end or on a broken chain. */
static uint32_t next_cluster(VOLUME *v, uint32_t c)
{
    uint8_t *p;
    uint32_t n;
    if (v->fs_type == 12) {
        if (!(p = at(v->fatbase + c + c / 2, 2))) return 0;
        n = c & 1 ? le16(p) >> 4 : le16(p) & 0xFFF;
    } else if (v->fs_type == 16) {
        if (!(p = at(v->fatbase + (uint64_t)c * 2, 2))) return 0;
        n = le16(p);
    } else {
        if (!(p = at(v->fatbase + (uint64_t)c * 4, 4))) return 0;
        n = le32(p) & 0x0FFFFFFF;
    }
    return n >= 2 && n < v->n_clst + 2 ? n : 0;
}

static uint64_t cluster_offset(VOLUME *v, uint32_t c)
{
    return v->database + (uint64_t)(c - 2) * v->csize;
}

/* Opens the folder that starts at cluster clst (0: the FAT12/16 root). */
static void dir_start(DIRSTATE *d, VOLUME *v, uint32_t clst)
{
    d->vol = v;
    d->clst = clst ? clst : v->fs_type == 32 ? v->rootclst : 0;
    d->idx = 0;
    d->open = 1;
}

/* The next used entry, or NULL at the end of the folder. */
static uint8_t *dir_next(DIRSTATE *d)
{
    VOLUME *v = d->vol;
    uint8_t *e;
    for (;;) {
        if (d->clst == 0) {
            if (d->idx >= v->n_rootdir) return NULL;
            e = at(v->dirbase + d->idx * 32, 32);
        } else {
            if (d->idx == v->csize / 32) {
                if (!(d->clst = next_cluster(v, d->clst))) return NULL;
                d->idx = 0;
            }
            e = at(cluster_offset(v, d->clst) + d->idx * 32, 32);
        }
        d->idx++;
        if (!e || e[0] == 0) return NULL;
        /* deleted, long-name, volume label, "." and ".." */
        if (e[0] != 0xE5 && e[11] != 0x0F && !(e[11] & 0x08) && e[0] != '.') return e;
    }
}

/* "NAME.EXT" of an entry; returns its length. */
static uint32_t entry_name(const uint8_t *e, char *out)
{
    uint32_t n = 0, i, end;
    for (end = 8; end > 0 && e[end - 1] == ' '; end--) {}
    for (i = 0; i < end; i++) out[n++] = (i == 0 && e[0] == 0x05) ? (char)0xE5 : (char)e[i];
    for (end = 11; end > 8 && e[end - 1] == ' '; end--) {}
    if (end > 8) out[n++] = '.';
    for (i = 8; i < end; i++) out[n++] = (char)e[i];
    out[n] = 0;
    return n;
}

static uint32_t entry_cluster(const uint8_t *e)
{
    return le16(e + 26) | le16(e + 20) << 16;
}

/* Follows a path such as "0:/DIR/FILE.BIN"; *entry is NULL for the root folder. */
static int find(const char *path, VOLUME **vol, uint8_t **entry)
{
    const char *p;
    char part[256], name[13];
    VOLUME *v = drive_of(path, &p);
    uint8_t *e = NULL;
    DIRSTATE d;
    if (!v) return FR_INVALID_DRIVE;
    if (!v->fs_type) return FR_NOT_ENABLED;
    for (;;) {
        size_t len;
        while (*p == '/' || *p == '\\') p++;
        if (!*p) break;
        for (len = 0; p[len] && p[len] != '/' && p[len] != '\\'; len++) {}
        if (len >= sizeof part) return FR_INVALID_NAME;
        memcpy(part, p, len);
        part[len] = 0;
        p += len;
        if (e && !(e[11] & 0x10)) return FR_NO_PATH;
        dir_start(&d, v, e ? entry_cluster(e) : 0);
        while ((e = dir_next(&d)) != NULL) {
            entry_name(e, name);
            if (strcasecmp(name, part) == 0) break;
        }
        if (!e) return *p ? FR_NO_PATH : FR_NO_FILE;
    }
    *vol = v;
    *entry = e;
    return FR_OK;
}

int f_opendir(const char *path)
{
    VOLUME *v;
    uint8_t *e;
    int res = find(path, &v, &e);
    if (res == FR_NO_FILE || (res == FR_OK && e && !(e[11] & 0x10))) return FR_NO_PATH;
    if (res == FR_OK) dir_start(&dir, v, e ? entry_cluster(e) : 0);
    return res;
}

int f_readdir_extern(char *names, char *atr, uint32_t *name_len, uint32_t *file_len)
{
    uint8_t *e;
    if (!dir.open) return FR_INVALID_OBJECT;
    if (!(e = dir_next(&dir))) return FR_NO_FILE;
    *name_len = entry_name(e, names);
    atr[0] = (e[11] & 0x10) ? '1' : '0';
    *file_len = le32(e + 28);
    return FR_OK;
}

int f_closedir(void)
{
    dir.open = 0;
    return FR_OK;
}

int f_open(const char *path)
{
    VOLUME *v;
    uint8_t *e;
    int res = find(path, &v, &e);
    if (res == FR_OK && (!e || (e[11] & 0x10))) return FR_NO_FILE;
    if (res != FR_OK) return res;
    file.vol = v;
    file.clst = entry_cluster(e);
    file.size = le32(e + 28);
    file.pos = 0;
    file.open = 1;
    return FR_OK;
}

int f_read(uint8_t *buff, uint32_t btr, uint32_t *br)
{
    VOLUME *v = file.vol;
    *br = 0;
    if (!file.open) return FR_INVALID_OBJECT;
    while (*br < btr && file.pos < file.size) {
        uint32_t in = file.pos % v->csize, n = v->csize - in;
        uint8_t *src;
        if (file.pos && in == 0 && !(file.clst = next_cluster(v, file.clst))) return FR_INT_ERR;
        if (file.clst < 2 || file.clst >= v->n_clst + 2) return FR_INT_ERR;
        if (n > btr - *br) n = btr - *br;
        if (n > file.size - file.pos) n = file.size - file.pos;
        if (!(src = at(cluster_offset(v, file.clst) + in, n))) return FR_DISK_ERR;
        memcpy(buff + *br, src, n);
        *br += n;
        file.pos += n;
    }
    return FR_OK;
}

int f_close(void)
{
    file.open = 0;
    return FR_OK;
}
