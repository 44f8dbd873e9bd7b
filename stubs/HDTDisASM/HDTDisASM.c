/*
 * Stand-in for the native x86 disassembler HDTDisASM.dll (012 Memory/DISASM.cs), handing the decoding
 * on to Debian's capstone. One handle keeps the mode (D bit, long mode) and the results of the last
 * instruction decoded through it, which the getters read.
 *   mode: long mode -> 64-bit, else D bit set -> 32-bit, else 16-bit; a new handle is 32-bit.
 *   text: "mnemonic operands" as capstone prints it (Intel syntax, lower case, branch targets absolute);
 *         bytes capstone cannot decode give "" (the callers show "???") and length 1.
 *   opcode: the byte after prefixes/REX and after a 0x0F escape (IsLongopcode then 1).
 *   ModRM reg: bits 5..3 of the ModRM byte (0 without one).
 *   displacement: the sign-extended rel8/rel16/rel32 of a relative branch, else the sign-extended
 *         memory displacement, else 0.
 * No buffer length is passed, so at most 15 bytes (the longest x86 instruction) are read.
 */
#include <capstone/capstone.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
	csh cs;
	cs_insn *insn;
	int32_t dbit, longmode, longopcode, length;
	uint8_t opcode, modrm_reg;
	uint64_t disp;
} disasm_t;

void *DISASM_Create(void)
{
	disasm_t *h = calloc(1, sizeof(disasm_t));
	if (!h) return NULL;
	if (cs_open(CS_ARCH_X86, CS_MODE_32, &h->cs) != CS_ERR_OK) { free(h); return NULL; }
	cs_option(h->cs, CS_OPT_DETAIL, CS_OPT_ON);
	h->insn = cs_malloc(h->cs);
	h->dbit = 1;
	return h;
}

void DISASM_Destroy(void *p)
{
	disasm_t *h = p;
	if (!h) return;
	cs_free(h->insn, 1);
	cs_close(&h->cs);
	free(h);
}

static int64_t sext(const uint8_t *b, int n)
{
	uint64_t v = 0;
	for (int i = n - 1; i >= 0; i--) v = v << 8 | b[i];
	return n >= 8 ? (int64_t)v : (int64_t)(v << (64 - 8 * n)) >> (64 - 8 * n);
}

/* Decodes one instruction at buf and fills the handle's results; out (may be NULL) gets the text. */
static void decode(disasm_t *h, const uint8_t *buf, uint64_t rip, char *out)
{
	const uint8_t *code = buf;
	size_t size = 15;
	uint64_t addr = rip;

	h->longopcode = 0; h->length = 1; h->opcode = 0; h->modrm_reg = 0; h->disp = 0;
	if (out) out[0] = 0;
	if (!buf) return;
	cs_option(h->cs, CS_OPT_MODE, h->longmode ? CS_MODE_64 : h->dbit ? CS_MODE_32 : CS_MODE_16);
	if (!cs_disasm_iter(h->cs, &code, &size, &addr, h->insn)) return;

	cs_insn *in = h->insn;
	cs_x86 *x = &in->detail->x86;
	h->length = in->size;
	h->longopcode = x->opcode[0] == 0x0F;
	h->opcode = h->longopcode ? x->opcode[1] : x->opcode[0];
	h->modrm_reg = (x->modrm >> 3) & 7;
	if (cs_insn_group(h->cs, in, CS_GRP_BRANCH_RELATIVE) && x->encoding.imm_offset && x->encoding.imm_size)
		h->disp = (uint64_t)sext(buf + x->encoding.imm_offset, x->encoding.imm_size);
	else if (x->encoding.disp_offset)
		h->disp = (uint64_t)x->disp;
	if (out) {
		strcpy(out, in->mnemonic);
		if (in->op_str[0]) { strcat(out, " "); strcat(out, in->op_str); }
	}
}

void DISASM_Disassemble(void *h, const uint8_t *buf, uint64_t rip, char *mnemonics) { decode(h, buf, rip, mnemonics); }
void DISASM_Decode(void *h, const uint8_t *buf) { decode(h, buf, 0, NULL); }
int32_t DISASM_IsLongopcode(void *h) { return ((disasm_t *)h)->longopcode; }
int32_t DISASM_GetLength(void *h) { return ((disasm_t *)h)->length; }
uint8_t DISASM_GetOpcode(void *h) { return ((disasm_t *)h)->opcode; }
uint8_t DISASM_GetModrmReg(void *h) { return ((disasm_t *)h)->modrm_reg; }
uint64_t DISASM_GetDisplacement(void *h) { return ((disasm_t *)h)->disp; }
void DISASM_SetLongMode(void *h, int32_t longmode) { ((disasm_t *)h)->longmode = longmode != 0; }
void DISASM_SetDbit(void *h, int32_t dbit) { ((disasm_t *)h)->dbit = dbit != 0; }
/* Long-mode code with REX read as 32-bit code (inc/dec for 0x40-0x4F): leave 64-bit mode for the D-bit mode. */
void DISASM_ClearRex32Mode(void *h) { ((disasm_t *)h)->longmode = 0; }
/* The text always goes into the buffer given to Disassemble; a marshalled string is a temporary copy. */
void DISASM_SetMnemonicBuffer(void *h, const char *mnemonic) { (void)h; (void)mnemonic; }
