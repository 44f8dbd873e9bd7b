/*
 * Stand-in for the debug probe's native library JTAGLib.dll and for the target computer behind
 * it (see README). It simulates the target: N nodes x C cores with per-core GPR/SR/MSR storage,
 * sparse physical memory, IO ports with PCI configuration mechanism #1 (0xCF8/0xCFC), debug-mode
 * state (HDT mode, DBReq, DBRdy), TAP data registers and batches. Also exports _controlfp, the one
 * msvcrt.dll entry point the Functions assembly imports (Mono maps msvcrt to libc, which lacks it).
 *
 * Settings (environment, read when the device is first opened):
 *   HDT_SIM_NODES  node count, 1..8 (default 2)        HDT_SIM_CORES  cores per node, 1..8 (default 2)
 *   HDT_SIM_CPUID  16-bit CPU id in the IDCODE, hex (default 0212)
 * The default CPU id 0x0212 is a family 0Fh (the code's "K8", family 8) dual-core part: the id is
 * ExtModel<<8 | Model<<4 | Stepping (CPUID 0x00020F12), so DataStore's own decoding gives RevId 4,
 * stepping 2, RevKey 80402 and 940 pins. The data store holds a CpuRec row for exactly this id.
 * The probe answers DevType 0 (RAVEN) and version 0x00010001 (firmware 1, FPGA rev 1): no Possum paths.
 * Status 0 is success; a failure returns a negative code (index into the C# errorMsgs table),
 * which JL_GetLastErrorCode then reports.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { E_GEN = -1, E_DEV = -2, E_DEVTYPE = -3, E_ARG = -4, E_BITS = -5, E_MEM = -6, E_ADDRTYPE = -7,
	E_LOCKED = -11, E_UNLOCKED = -12, E_TIMEOUT = -14, E_OVERFLOW = -15 };
enum { GPR = 1, SR = 2, MSR = 3, MEM = 4, IO = 5 };

typedef struct { uint64_t CPUMask, Address, Value; int32_t Result; uint8_t AddrType, OpType, sizeInBits; } BatchElement;
typedef struct { uint8_t DevType, r1, r2, r3; uint64_t Reserved1, Reserved2; } DEVICE_INFO;
typedef struct { uint8_t OpType, FuncType, r1, r2; uint64_t CtrlValue, Reserved1, Reserved2, Reserved3; uint32_t IsSupported; } FUNCCTRL;
_Static_assert(sizeof(BatchElement) == 32 && sizeof(DEVICE_INFO) == 24 && sizeof(FUNCCTRL) == 48, "C# layout");

#define MAXCPU 64
#define IOAPIC 0xFECFF000ULL
typedef struct kv { uint64_t key, val; struct kv *next; } kv;
typedef struct pg { uint64_t pfn; struct pg *next; uint8_t b[4096]; } pg;
typedef struct { int halted, dbreq; uint32_t cf8; uint64_t cmdres, dr[256]; } cpu_t;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static int dev, opened, inited, locked, last_err, nnodes, ncores;
static unsigned id16;
static uint64_t allmask, retry[3] = { 3, 3, 3 };
static int rst_en, rst_latch, trg_en, first_node = 0xFF;
static cpu_t cpu[MAXCPU];
static kv *regs[4096];
static pg *pages[1024];
static uint8_t io[0x10000], pcicfg[8][4][256], ioapic_idx;
static uint32_t ioapic[0x40];

static uint64_t bits_mask(int n) { return n >= 64 ? ~0ULL : (1ULL << n) - 1; }
static int node_of(int c) { return c / ncores; }
static uint32_t cpuid_eax(void) { return ((id16 >> 8) & 0xF) << 16 | 0xF00 | (id16 & 0xFF); }

/* ---- register storage: (core, space, address) -> value, 0 until written ---- */
static kv **reg_ref(int c, int t, uint32_t a)
{
	uint64_t k = (uint64_t)c << 40 | (uint64_t)t << 32 | a;
	kv **p = &regs[(k ^ k >> 13 ^ k >> 40) & 4095];
	while (*p && (*p)->key != k) p = &(*p)->next;
	return p;
}
static uint64_t reg_get(int c, int t, uint32_t a) { kv *e = *reg_ref(c, t, a); return e ? e->val : 0; }
static int reg_set(int c, int t, uint32_t a, uint64_t v)
{
	kv **p = reg_ref(c, t, a);
	if (!*p) {
		if (!(*p = calloc(1, sizeof(kv)))) return E_MEM;
		(*p)->key = (uint64_t)c << 40 | (uint64_t)t << 32 | a;
	}
	(*p)->val = v;
	return 0;
}
/* The "Emem" block holds copies of CR0, CR3, CR4 and DR0-3: keep one value for both addresses. */
static uint32_t sr_canon(uint32_t a)
{
	if (a == 0x220) return 0x000;
	if (a == 0x22C) return 0x10A;
	if (a == 0x230) return 0x001;
	if (a >= 0x350 && a <= 0x35C && !(a & 3)) return 2 + (a - 0x350) / 4;
	return a;
}

/* ---- physical memory: 4 KB pages on first write, plus the legacy IOAPIC index/data window ---- */
static uint8_t *mem_page(uint64_t pfn, int create)
{
	pg **p = &pages[(pfn ^ pfn >> 10) & 1023];
	while (*p && (*p)->pfn != pfn) p = &(*p)->next;
	if (!*p && create && (*p = calloc(1, sizeof(pg)))) (*p)->pfn = pfn;
	return *p ? (*p)->b : NULL;
}
static uint8_t mem_rd(uint64_t a)
{
	if (a - IOAPIC < 0x20) {
		if (a == IOAPIC) return ioapic_idx;
		return a - IOAPIC >= 0x10 && a - IOAPIC < 0x14 ? ioapic[ioapic_idx & 0x3F] >> 8 * (a - IOAPIC - 0x10) : 0;
	}
	uint8_t *p = mem_page(a >> 12, 0);
	return p ? p[a & 0xFFF] : 0;
}
static int mem_wr(uint64_t a, uint8_t v)
{
	if (a - IOAPIC < 0x20) {
		int sh = 8 * ((int)(a - IOAPIC) - 0x10), i = ioapic_idx & 0x3F;
		if (a == IOAPIC) ioapic_idx = v;
		else if (sh >= 0 && sh < 32 && i != 1)	/* index 1, the version register, is read-only */
			ioapic[i] = (ioapic[i] & ~(0xFFu << sh)) | (uint32_t)v << sh;
		return 0;
	}
	uint8_t *p = mem_page(a >> 12, 1);
	if (!p) return E_MEM;
	p[a & 0xFFF] = v;
	return 0;
}

/* ---- IO space: CF8 address latch per core, CFC-CFF config data, other ports plain storage ---- */
static uint8_t *pci_fn(uint32_t cf8)
{
	int bus = cf8 >> 16 & 0xFF, d = cf8 >> 11 & 0x1F, fn = cf8 >> 8 & 7;
	if (!(cf8 & 0x80000000u) || bus != 0 || d < 24 || d >= 24 + nnodes || fn > 3) return NULL;
	return pcicfg[d - 24][fn];
}
static uint64_t io_rd(int c, uint32_t port, int n)
{
	uint64_t v = 0;
	if (port == 0xCF8 && n == 4) return cpu[c].cf8;
	for (int i = n - 1; i >= 0; i--) {
		uint32_t p = port + i;
		uint8_t *f = pci_fn(cpu[c].cf8), b;
		if (p >= 0xCFC && p <= 0xCFF)
			b = f ? f[(cpu[c].cf8 & 0xFC) + (p - 0xCFC)] : 0xFF;
		else
			b = io[p];
		v = v << 8 | b;
	}
	return v;
}
static void io_wr(int c, uint32_t port, int n, uint64_t v)
{
	if (port == 0xCF8 && n == 4) { cpu[c].cf8 = (uint32_t)v; return; }
	for (int i = 0; i < n; i++, v >>= 8) {
		uint32_t p = port + i;
		uint8_t *f = pci_fn(cpu[c].cf8);
		int off = (cpu[c].cf8 & 0xFC) + (p - 0xCFC);
		if (p < 0xCFC || p > 0xCFF)
			io[p] = (uint8_t)v;
		else if (f && off >= 4 && (off < 8 || off >= 0x0C) && off != 0x0E)	/* ids, class, header type: read-only */
			f[off] = (uint8_t)v;
	}
}
static void put32(uint8_t *p, uint32_t v) { for (int i = 0; i < 4; i++) p[i] = (uint8_t)(v >> 8 * i); }

/* ---- architectural state: flat 32-bit protected mode at power-up, x86 reset state on RESUME_RESET ---- */
static void core_state(int c, int reset)
{
	for (uint32_t r = 0; r <= 0x12; r++) reg_set(c, GPR, r, 0);
	reg_set(c, GPR, 2, reset ? cpuid_eax() : 0);	/* EDX holds the signature after reset */
	reg_set(c, GPR, 8, 2);
	reg_set(c, GPR, 9, reset ? 0xFFF0 : 0x00100000);
	reg_set(c, SR, 0x000, reset ? 0x60000010 : 0x00000011);	/* CR0: PE (flat) or CD|NW|ET (reset) */
	reg_set(c, SR, 0x001, 0); reg_set(c, SR, 0x10A, 0); reg_set(c, SR, 0x228, 0);
	for (uint32_t r = 2; r <= 5; r++) reg_set(c, SR, r, 0);
	reg_set(c, SR, 0x006, 0x400); reg_set(c, SR, 0x248, 0xFFFF0FF0);
	for (int i = 0; i < 6; i++) {	/* ES CS SS DS FS GS */
		int cs = i == 1;
		/* attribute = descriptor bits 8-23: type 0-3, S 4, DPL 5-6, P 7, AVL 12, L 13, D/B 14, G 15 */
		reg_set(c, SR, 0xE0 + i, reset ? (cs ? 0xF000 : 0) : (cs ? 0x08 : 0x10));
		reg_set(c, SR, 0xA0 + i, reset && cs ? 0xFFFF0000 : 0);
		reg_set(c, SR, 0x80 + i, reset ? 0xFFFF : 0xFFFFFFFF);
		reg_set(c, SR, 0xC0 + i, reset ? (cs ? 0x9B : 0x93) : (cs ? 0xC09B : 0xC093));
	}
	reg_set(c, SR, 0xAA, reset ? 0 : 0x1000); reg_set(c, SR, 0x8A, reset ? 0xFFFF : 0x17);	/* GDTR */
	reg_set(c, SR, 0xAC, 0); reg_set(c, SR, 0x8C, 0xFFFF);					/* IDTR */
	reg_set(c, SR, 0xAB, 0); reg_set(c, SR, 0x8B, 0xFFFF); reg_set(c, SR, 0xCB, 0x82);	/* LDTR */
	reg_set(c, SR, 0xAD, 0); reg_set(c, SR, 0x8D, 0xFFFF); reg_set(c, SR, 0xCD, 0x8B);	/* TR */
	reg_set(c, SR, 0x1DD, cpuid_eax());
	reg_set(c, MSR, 0xC0000080, 0);
	reg_set(c, MSR, 0x1B, c == 0 ? 0xFEE00900 : 0xFEE00800);	/* bit 8: bootstrap processor */
}

static void sim_init(void)
{
	const char *s;
	nnodes = (s = getenv("HDT_SIM_NODES")) ? atoi(s) : 2;
	ncores = (s = getenv("HDT_SIM_CORES")) ? atoi(s) : 2;
	id16 = (s = getenv("HDT_SIM_CPUID")) ? (unsigned)strtoul(s, NULL, 16) & 0xFFFF : 0x0212;
	if (nnodes < 1 || nnodes > 8) nnodes = 2;
	if (ncores < 1 || ncores > 8) ncores = 2;
	allmask = bits_mask(nnodes * ncores);
	memset(io, 0xFF, sizeof io);
	for (int c = 0; c < nnodes * ncores; c++) {
		cpu[c].halted = 1;	/* the target starts halted in HDT mode */
		cpu[c].dr[0x10] = 1;	/* HW_CFG feature word: BIST enabled */
		core_state(c, 0);
		reg_set(c, MSR, 0xC0011004, 0x00000001078BFBFFULL);	/* CPUID 1 ECX:EDX */
		reg_set(c, MSR, 0xC0011005, 0x00000003E3D3FBFFULL);	/* CPUID 80000001h ECX:EDX */
		reg_set(c, MSR, 0xC0012112, 0x40001000);		/* L2: 1024 KB */
		reg_set(c, MSR, 0xC001001A, 0x40000000);		/* TOP_MEM: 1 GB */
	}
	for (int n = 0; n < nnodes; n++)
		for (int f = 0; f < 4; f++) {
			uint8_t *p = pcicfg[n][f];
			put32(p, (0x1100u + f) << 16 | 0x1022);
			put32(p + 8, 0x06000000);		/* host bridge */
			if (f == 0) put32(p + 0x0C, 0x00800000);	/* multi-function */
			if (f == 0) put32(p + 0x60, n | (nnodes - 1) << 4);	/* node id, node count */
			if (f == 0) put32(p + 0x98, 0x6);	/* link 0: init complete, noncoherent */
			if (f == 3) put32(p + 0xE8, (ncores - 1) << 12);	/* cores per node */
			if (f == 1) for (int k = 0; k < nnodes; k++) {	/* DRAM range k: 512 MB on node k, read/write enabled */
				put32(p + 0x40 + 8 * k, k * 0x20u << 16 | 3); put32(p + 0x44 + 8 * k, (k * 0x20u + 0x1F) << 16 | k); }
		}
	/* flat GDT at 0x1000: null, 4 GB code, 4 GB data */
	uint64_t gdt[3] = { 0, 0x00CF9B000000FFFFULL, 0x00CF93000000FFFFULL };
	for (int i = 0; i < 24; i++) mem_wr(0x1000 + i, (uint8_t)(gdt[i / 8] >> 8 * (i % 8)));
	ioapic[0] = 0x02000000; ioapic[1] = 0x00170011;
	for (int i = 0x10; i < 0x40; i += 2) ioapic[i] = 0x10000;	/* redirection entries masked */
	inited = 1;
}

/* ---- helpers shared by the entry points (mutex held) ---- */
static int check_mask(uint64_t m) { return m && !(m & ~allmask) ? 0 : E_ARG; }
static int low_cpu(uint64_t m) { return __builtin_ctzll(m); }
static void halt(int c)
{
	if (!cpu[c].halted && first_node == 0xFF) first_node = node_of(c);
	cpu[c].halted = 1;
}

/* Cache-array access pairs (address MSR, data MSRs): an address write with W (bit 31) stores the data MSRs under
 * that address, one without W loads them; the store is per core, keyed by the address without W. */
static const uint32_t ca_pair[3][3] = { { 0xC00121A0, 0xC00121A2, 0xC00121A2 }, { 0xC00121D4, 0xC00121BF, 0xC00121D2 },
	{ 0xC0012168, 0xC0012169, 0xC0012169 } };
static int ca_access(int c, uint32_t a, uint64_t v)
{
	int rc = 0;
	for (int p = 0; p < 3; p++)
		for (int d = 1; d < 3 && a == ca_pair[p][0] && !rc; d++)
			rc = v >> 31 & 1 ? reg_set(c, 8 + 2 * p + d, (uint32_t)v & 0x7FFFFFFF, reg_get(c, MSR, ca_pair[p][d]))
				: reg_set(c, MSR, ca_pair[p][d], reg_get(c, 8 + 2 * p + d, (uint32_t)v & 0x7FFFFFFF));
	return rc;
}

static int access1(int c, int t, uint64_t a, int bits, uint64_t *v, int wr)
{
	int n = (bits + 7) / 8, rc = 0;
	uint64_t m = bits_mask(bits);
	if (bits < 1 || bits > 64) return E_BITS;
	if (t < GPR || t > IO) return E_ADDRTYPE;
	if (!cpu[c].halted) return E_TIMEOUT;
	if (t == SR && (a == 0xD08 || a == 0xD0C)) { t = IO; a = a == 0xD08 ? 0xCF8 : 0xCFC; }
	switch (t) {
	case GPR: case SR: case MSR:
		if (a > 0xFFFFFFFFULL) return E_ARG;
		if (t == SR) a = sr_canon((uint32_t)a);
		if (!wr) { *v = reg_get(c, t, (uint32_t)a) & m; return 0; }
		rc = reg_set(c, t, (uint32_t)a, *v & m);
		if (!rc && t == MSR) rc = ca_access(c, (uint32_t)a, *v & m);
		if (!rc && t == MSR && a == 0xC0010020) {	/* patch loader: the patch id is the dword at +4 */
			uint64_t id = 0;
			for (int i = 3; i >= 0; i--) id = id << 8 | mem_rd((*v & m) + 4 + i);
			rc = reg_set(c, MSR, 0x8B, id);
		}
		return rc;
	case MEM:
		if (!wr) {
			uint64_t x = 0;
			for (int i = n - 1; i >= 0; i--) x = x << 8 | mem_rd(a + i);
			*v = x & m;
			return 0;
		}
		for (int i = 0; i < n && !rc; i++) rc = mem_wr(a + i, (uint8_t)((*v & m) >> 8 * i));
		return rc;
	default:
		if (bits > 32) return E_BITS;
		if (a + n > 0x10000) return E_ARG;
		if (wr) io_wr(c, (uint32_t)a, n, *v & m);
		else *v = io_rd(c, (uint32_t)a, n) & m;
		return 0;
	}
}
/* Writes and commands go to every selected core; reads come from the lowest one. */
static int access_mask(uint64_t mask, int t, uint64_t a, int bits, uint64_t *v, int wr)
{
	int rc = check_mask(mask);
	if (rc) return rc;
	if (!wr) return access1(low_cpu(mask), t, a, bits, v, 0);
	for (int c = 0; c < MAXCPU && !rc; c++)
		if (mask >> c & 1) { uint64_t x = *v; rc = access1(c, t, a, bits, &x, 1); }
	return rc;
}
static int misc(uint64_t mask, uint64_t sub)
{
	int rc = check_mask(mask);
	if (rc) return rc;
	if (sub > 10) return E_ARG;
	for (int c = 0; c < MAXCPU; c++)
		if (mask >> c & 1 && (sub == 5 || (sub >= 7 && sub <= 9)) && !cpu[c].halted) return E_TIMEOUT;
	for (int c = 0; c < MAXCPU; c++) {
		if (!(mask >> c & 1)) continue;
		if (sub == 1) {	/* RESUME_RESET: reset, then run or, with DBReq asserted, halt at the reset vector */
			core_state(c, 1);
			if (rst_en) rst_latch = 1;
		}
		if (sub == 5)	/* SINGLE_STEP: the core stays halted, DR6.BS set */
			reg_set(c, SR, 0x248, reg_get(c, SR, 0x248) | 0x4000);
		else if (sub <= 4 || sub == 6 || sub == 10) {	/* resume types: run unless DBReq holds the core */
			cpu[c].halted = 0;
			if (cpu[c].dbreq) halt(c);
		}
		/* 7 breakpoint setup, 8 TLB flush, 9 WBINVD: nothing to model, the core stays halted */
	}
	return 0;
}

#define LOCK pthread_mutex_lock(&mu)
#define RET(x) do { int r_ = (x); if (r_) last_err = r_; pthread_mutex_unlock(&mu); return r_; } while (0)
#define OPEN(h) LOCK; if ((h) != (void *)&dev || !opened) RET(E_DEV)

/* ---- entry points ---- */
int JL_OpenDevice(uint8_t devType, void **ph)
{
	LOCK;
	if (devType < 1 || devType > 3) RET(E_DEVTYPE);
	if (!ph) RET(E_ARG);
	if (!inited) sim_init();
	opened++;
	*ph = &dev;
	RET(0);
}
int JL_CloseDevice(void *h) { OPEN(h); opened--; RET(0); }
int JL_GetLastErrorCode(void) { LOCK; int e = last_err; pthread_mutex_unlock(&mu); return e; }
int JL_LockDriver(void) { LOCK; if (locked) RET(E_LOCKED); locked = 1; RET(0); }
int JL_UnlockDriver(void) { LOCK; if (!locked) RET(E_UNLOCKED); locked = 0; RET(0); }
int JL_GetDeviceInfo(void *h, DEVICE_INFO *d)
{
	OPEN(h);
	if (!d) RET(E_ARG);
	memset(d, 0, sizeof *d);	/* DevType 0 = RAVEN */
	RET(0);
}
int JTAG_ConnectedToTarget(void *h) { OPEN(h); RET(0); }
int JTAG_GetVersionInfo(void *h, uint64_t *v) { OPEN(h); if (!v) RET(E_ARG); *v = 0x00010001; RET(0); }
int JTAG_GetNumberNodes(void *h, uint8_t *n) { OPEN(h); if (!n) RET(E_ARG); *n = (uint8_t)nnodes; RET(0); }
int JTAG_GetNumberCoresPerNode(void *h, uint8_t *n) { OPEN(h); if (!n) RET(E_ARG); *n = (uint8_t)ncores; RET(0); }
int JTAG_GetCPUMask(void *h, uint8_t node, uint8_t core, uint64_t *mask)
{
	OPEN(h);
	if (!mask) RET(E_ARG);
	if (node == 0xFF && core == 0xFF) *mask = allmask;
	else if (node < nnodes && core == 0xFF) *mask = bits_mask(ncores) << node * ncores;
	else if (node < nnodes && core < ncores) *mask = 1ULL << (node * ncores + core);
	else RET(E_ARG);
	RET(0);
}
int JTAG_GetCoreEnabled(void *h, uint8_t node, uint8_t core, uint64_t *en)
{
	OPEN(h);
	if (!en || node >= nnodes || core >= ncores) RET(E_ARG);
	*en = 1;
	RET(0);
}
int JTAG_ResetTAP(void *h)
{
	OPEN(h);
	for (int c = 0; c < nnodes * ncores; c++) { memset(cpu[c].dr, 0, sizeof cpu[c].dr); cpu[c].dr[0x10] = 1; }
	RET(0);
}
/* A DR scan after loading irCmd: the captured register comes out LSB first in data, data goes in. */
int JTAG_TAPCommand(void *h, uint64_t mask, uint8_t ir, uint64_t nBits, uint8_t *data)
{
	OPEN(h);
	if (check_mask(mask) || !data) RET(E_ARG);
	if (nBits == 0) RET(E_BITS);
	if (nBits > 64) RET(E_OVERFLOW);
	int c = low_cpu(mask), n = (int)(nBits + 7) / 8;
	uint64_t m = bits_mask((int)nBits), in = 0, out;
	for (int i = n - 1; i >= 0; i--) in = in << 8 | data[i];
	out = ir == 2 ? ((uint64_t)id16 << 12 | 0x003) : cpu[c].dr[ir];	/* IDCODE: id, AMD JEDEC 0x01, 1 */
	for (int k = 0; k < MAXCPU && ir != 2; k++)
		if (mask >> k & 1) cpu[k].dr[ir] = in & m;
	for (int i = 0; i < n; i++) data[i] = (uint8_t)((out & m) >> 8 * i);
	RET(0);
}
int JTAG_ShiftOutInstruction(void *h, uint8_t *bits, int32_t n) { OPEN(h); if (n < 0 || (n && !bits)) RET(E_ARG); RET(0); }
int JTAG_ShiftOutInData(void *h, uint8_t *out, int32_t n, uint8_t *in)
{
	OPEN(h);
	if (n < 0 || (n && (!out || !in))) RET(E_ARG);
	memcpy(in, out, (size_t)(n + 7) / 8);
	RET(0);
}
int SCAN_RetrieveData(void *h, uint64_t mask, uint8_t *bits, int32_t n)
{
	OPEN(h);
	if (check_mask(mask) || n < 0 || (n && !bits)) RET(E_ARG);
	memset(bits, 0, (size_t)(n + 7) / 8);
	RET(0);
}
int HDT_GetDBRdyAsserted(void *h, uint64_t mask, int32_t *asserted)
{
	OPEN(h);
	if (check_mask(mask) || !asserted) RET(E_ARG);
	*asserted = 1;
	for (int c = 0; c < MAXCPU; c++) if (mask >> c & 1 && !cpu[c].halted) *asserted = 0;
	RET(0);
}
int HDT_GetDBReqAsserted(void *h, uint64_t mask, int32_t *asserted)
{
	OPEN(h);
	if (check_mask(mask) || !asserted) RET(E_ARG);
	*asserted = 1;
	for (int c = 0; c < MAXCPU; c++) if (mask >> c & 1 && !cpu[c].dbreq) *asserted = 0;
	RET(0);
}
int HDT_AssertDBReq(void *h, uint64_t mask, int32_t assert)
{
	OPEN(h);
	if (check_mask(mask)) RET(E_ARG);
	for (int c = 0; c < MAXCPU; c++)
		if (mask >> c & 1) { cpu[c].dbreq = assert != 0; if (assert) halt(c); }	/* deassert does not resume */
	RET(0);
}
int HDT_EnterHDTMode(void *h, uint64_t mask)
{
	OPEN(h);
	if (check_mask(mask)) RET(E_ARG);
	for (int c = 0; c < MAXCPU; c++) if (mask >> c & 1) halt(c);
	RET(0);
}
int HDT_Misc(void *h, uint64_t mask, uint64_t sub) { OPEN(h); RET(misc(mask, sub)); }
int HDT_NULLCommand(void *h, uint64_t mask, uint64_t v) { OPEN(h); (void)v; RET(check_mask(mask)); }
/* Command 0xF is the Misc command with the sub-function as data; its status is the result. */
int HDT_ExecuteCommand(void *h, uint64_t mask, uint8_t cmd, uint64_t data)
{
	OPEN(h);
	if (cmd != 0xF) RET(E_ARG);
	int rc = misc(mask, data);
	if (rc != E_ARG) for (int c = 0; c < MAXCPU; c++) if (mask >> c & 1) cpu[c].cmdres = (uint64_t)(int64_t)rc;
	RET(rc);
}
int HDT_GetCommandResults(void *h, uint64_t mask, uint64_t *res)
{
	OPEN(h);
	if (check_mask(mask) || !res) RET(E_ARG);
	*res = cpu[low_cpu(mask)].cmdres;
	RET(0);
}
int HDT_Read(void *h, uint64_t mask, uint8_t t, uint64_t a, uint8_t bits, uint64_t *v)
{
	OPEN(h);
	if (!v) RET(E_ARG);
	RET(access_mask(mask, t, a, bits, v, 0));
}
int HDT_Write(void *h, uint64_t mask, uint8_t t, uint64_t a, uint8_t bits, uint64_t v)
{
	OPEN(h);
	RET(access_mask(mask, t, a, bits, &v, 1));
}
static int block(void *h, uint64_t mask, uint8_t t, uint64_t a, uint32_t *n, uint8_t *buf, int wr)
{
	OPEN(h);
	if (!n) RET(E_ARG);
	int rc = check_mask(mask) ? E_ARG : t != MEM ? E_ADDRTYPE : (*n && !buf) ? E_ARG : 0;
	for (int c = 0; c < MAXCPU && !rc; c++) if (mask >> c & 1 && !cpu[c].halted) rc = E_TIMEOUT;
	uint32_t i = 0;
	for (; !rc && i < *n; i++)
		if (wr) rc = mem_wr(a + i, buf[i]); else buf[i] = mem_rd(a + i);
	*n = rc ? (i ? i - 1 : 0) : i;	/* bytes actually moved */
	RET(rc);
}
int HDT_ReadBlock(void *h, uint64_t mask, uint8_t t, uint64_t a, uint32_t *n, uint8_t *buf) { return block(h, mask, t, a, n, buf, 0); }
int HDT_WriteBlock(void *h, uint64_t mask, uint8_t t, uint64_t a, uint32_t *n, uint8_t *buf) { return block(h, mask, t, a, n, buf, 1); }
int HDT_DoBatch(void *h, BatchElement *e, int32_t n)
{
	OPEN(h);
	if (n < 0 || (n && !e)) RET(E_ARG);
	int first = 0;
	for (int i = 0; i < n; i++) {
		uint64_t v = e[i].Value;
		e[i].Result = e[i].OpType > 1 ? E_ARG
			: access_mask(e[i].CPUMask, e[i].AddrType, e[i].Address, e[i].sizeInBits, &v, e[i].OpType == 1);
		if (e[i].OpType == 0 && !e[i].Result) e[i].Value = v;
		if (e[i].Result && !first) first = e[i].Result;
	}
	RET(first);
}
/* FuncType 0 CPU-reset detect, 1 first DBRdy node, 2 trigger-in detect; OpType 0 get, 2 enable, 3 clear. */
int HDT_FunctionControl(void *h, FUNCCTRL *f)
{
	OPEN(h);
	if (!f) RET(E_ARG);
	if (f->FuncType > 2 || (f->OpType != 0 && f->OpType != 2 && f->OpType != 3)) { f->IsSupported = 0; RET(E_ARG); }
	f->IsSupported = 1;
	int *en = f->FuncType == 0 ? &rst_en : f->FuncType == 2 ? &trg_en : NULL;
	if (f->OpType == 2 && en) { *en = f->CtrlValue != 0; if (f->FuncType == 0) rst_latch = 0; }
	if (f->OpType == 3) { if (f->FuncType == 0) rst_latch = 0; if (f->FuncType == 1) first_node = 0xFF; }
	if (f->OpType == 0) {
		if (f->FuncType == 0) f->CtrlValue = rst_en && rst_latch;
		else if (f->FuncType == 2) f->CtrlValue = 0;	/* no trigger input is wired to the simulator */
		else {
			int fn = first_node;
			for (int c = 0; fn == 0xFF && c < nnodes * ncores; c++) if (cpu[c].halted) fn = node_of(c);
			f->CtrlValue = (uint64_t)fn;
		}
	}
	RET(0);
}
int HDT_FirstDBRdyNode(void *h, uint8_t *node)
{
	OPEN(h);
	if (!node) RET(E_ARG);
	*node = 0xFF;
	for (int c = 0; c < nnodes * ncores; c++) if (cpu[c].halted) { *node = (uint8_t)node_of(c); break; }
	RET(0);
}
int HDT_Configuration(void *h, uint8_t op, uint8_t cfg, uint64_t *v)
{
	OPEN(h);
	if (!v || cfg > 2 || op > 1) RET(E_ARG);
	if (op == 0) *v = retry[cfg]; else retry[cfg] = *v;
	RET(0);
}

/* msvcrt.dll _controlfp: keeps the calling thread's x87-style control word (new bits under mask)
 * and returns the updated word. Default is the CRT's _CW_DEFAULT (all exceptions masked). */
static __thread uint32_t cw = 0x0009001F;
uint32_t _controlfp(uint32_t newcw, uint32_t mask) { cw = (cw & ~mask) | (newcw & mask); return cw; }
