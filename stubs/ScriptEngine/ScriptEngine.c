/*
 * Stand-in for ScriptEngine.dll, the script engine behind the Script Console (SEWrapper.cs), handing
 * on to Debian's libperl: each engine handle is its own embedded Perl interpreter. Commands and files
 * run in an eval; print/printf/syswrite to STDOUT reach the output callback, as do STDERR (if
 * displayError) and warnings (if displayWarning); a failure returns 0 and keeps $@ for
 * SE_GetLastErrorMessage, without showing it. A script's exit ends only the script.
 * The hdtPerl package is XS code acting on the simulated target through the JTAGLib.dll stand-in
 * (stubs/JTAGLib, linked, so the same process shares one target; its lock is never held here):
 *   setnode N / setcore N            select node N (core 0) / core N of the selected node; default 0/0
 *   read_gpr32|read_sr32|read_msr32|read_io32 AHI, ALO, BITS, \$HI, \$LO
 *                                    read address AHI<<32|ALO; the value's halves go to $HI/$LO
 *   write_gpr32|write_sr32|write_msr32|write_io32 AHI, ALO, BITS, VHI, VLO
 *   newqw 'HEX'                      the 64-bit number the hex text (0x optional) gives
 *   read_memory64 ADDR, BITS, $VAR   read physical memory into $VAR (or into the scalar a ref points to)
 *   write_memory64 ADDR, BITS, VALUE
 *   execute_hdt_command32 CMD, DHI, DLO [, \$RESULT]   HDT command (0xF = Misc, data = sub-function)
 * Each returns the probe status: 0, or the stand-in's negative error code.
 */
#define PERL_NO_GET_CONTEXT
#include <EXTERN.h>
#include <perl.h>
#include <XSUB.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

int JL_OpenDevice(uint8_t devType, void **ph);
int JTAG_GetCPUMask(void *h, uint8_t node, uint8_t core, uint64_t *mask);
int HDT_Read(void *h, uint64_t mask, uint8_t t, uint64_t a, uint8_t bits, uint64_t *v);
int HDT_Write(void *h, uint64_t mask, uint8_t t, uint64_t a, uint8_t bits, uint64_t v);
int HDT_ExecuteCommand(void *h, uint64_t mask, uint8_t cmd, uint64_t data);
int HDT_GetCommandResults(void *h, uint64_t mask, uint64_t *res);
EXTERN_C void boot_DynaLoader(pTHX_ CV *cv);

typedef int (*se_cb)(const char *msg);
typedef struct {
	PerlInterpreter *perl;
	se_cb cb;
	int show_err, show_warn, node, core, busy;
	uint64_t mask;		/* selected cpu mask, 0 until first needed */
	char err[2048];
} engine;

static __thread engine *cur;	/* the engine running on this thread */
static pthread_once_t sys_once = PTHREAD_ONCE_INIT, probe_once = PTHREAD_ONCE_INIT;
static void *probe;
static int last_code;

/* Output handles and helpers, run in every new interpreter. */
static const char prelude[] =
	"package SE::Out;\n"
	"sub TIEHANDLE { my ($c, $fd) = @_; bless \\$fd, $c }\n"
	"sub PRINT { my $s = shift; SE::out($$s, join($, // '', @_) . ($\\ // '')); 1 }\n"
	"sub PRINTF { my $s = shift; SE::out($$s, sprintf(shift, @_)); 1 }\n"
	"sub WRITE { my ($s, $b, $l, $o) = @_; $l //= length $b; SE::out($$s, substr($b, $o // 0, $l)); $l }\n"
	"sub BINMODE { 1 } sub CLOSE { 1 } sub FILENO { ${$_[0]} }\n"
	"sub SE::run { my $f = shift; $f = \"./$f\" unless $f =~ m{^\\.?/};\n"
	"  -e $f or die \"Unable to open $f: $!\\n\"; do $f; die $@ if $@; 1 }\n"
	"package main;\n"
	"tie *STDOUT, 'SE::Out', 1; tie *STDERR, 'SE::Out', 2;\n"
	"$SIG{__WARN__} = sub { SE::out(3, $_[0]) };\n"
	"*CORE::GLOBAL::exit = sub { die bless [], 'SE::Exit' };\n";

static void sys_init(void)
{
	static char a0[] = "", *av[] = { a0, NULL }, **argv = av;
	static int argc = 1;
	char **env = NULL;
	PERL_SYS_INIT3(&argc, &argv, &env);
}
static void probe_open(void) { if (JL_OpenDevice(3, &probe)) probe = NULL; }

static int sel(engine *e, int node, int core)
{
	uint64_t m;
	int rc;
	pthread_once(&probe_once, probe_open);
	if (!probe) return -2;
	if ((rc = JTAG_GetCPUMask(probe, (uint8_t)node, (uint8_t)core, &m))) return rc;
	e->node = node; e->core = core; e->mask = m;
	return 0;
}
static int ready(engine *e) { return e->mask ? 0 : sel(e, e->node, e->core); }
static SV *dest(SV *sv) { return SvROK(sv) ? SvRV(sv) : sv; }

/* SE::out FD, TEXT: 1 STDOUT, 2 STDERR (shown if displayError), 3 warning (if displayWarning) */
XS(xs_out)
{
	dXSARGS;
	engine *e = cur;
	int fd = (int)SvIV(ST(0));
	const char *s = SvPV_nolen(ST(1));	/* bytes as printed: UTF-8 source text stays UTF-8 */
	if (items == 2 && e && e->cb && (fd == 1 || (fd == 2 && e->show_err) || (fd == 3 && e->show_warn)))
		e->cb(s);
	XSRETURN_EMPTY;
}
XS(xs_select)	/* any_i32: 0 setnode, 1 setcore */
{
	dXSARGS;
	if (items != 1) croak_xs_usage(cv, "n");
	int n = (int)SvIV(ST(0));
	XSRETURN_IV(XSANY.any_i32 ? sel(cur, cur->node, n) : sel(cur, n, 0));
}
XS(xs_read32)	/* any_i32: address space */
{
	dXSARGS;
	uint64_t v;
	int rc;
	if (items != 5) croak_xs_usage(cv, "addrHi, addrLo, bits, \\$valHi, \\$valLo");
	if (!(rc = ready(cur)) && !(rc = HDT_Read(probe, cur->mask, (uint8_t)XSANY.any_i32,
		SvUV(ST(0)) << 32 | (SvUV(ST(1)) & 0xFFFFFFFF), (uint8_t)SvUV(ST(2)), &v))) {
		sv_setuv_mg(dest(ST(3)), v >> 32);
		sv_setuv_mg(dest(ST(4)), v & 0xFFFFFFFF);
	}
	XSRETURN_IV(rc);
}
XS(xs_write32)
{
	dXSARGS;
	int rc;
	if (items != 5) croak_xs_usage(cv, "addrHi, addrLo, bits, valHi, valLo");
	if (!(rc = ready(cur)))
		rc = HDT_Write(probe, cur->mask, (uint8_t)XSANY.any_i32, SvUV(ST(0)) << 32 | (SvUV(ST(1)) & 0xFFFFFFFF),
			(uint8_t)SvUV(ST(2)), SvUV(ST(3)) << 32 | (SvUV(ST(4)) & 0xFFFFFFFF));
	XSRETURN_IV(rc);
}
XS(xs_newqw)
{
	dXSARGS;
	if (items != 1) croak_xs_usage(cv, "hex");
	XSRETURN_UV((UV)strtoull(SvPV_nolen(ST(0)), NULL, 16));
}
XS(xs_read64)
{
	dXSARGS;
	uint64_t v;
	int rc;
	if (items != 3) croak_xs_usage(cv, "addr, bits, $val");
	if (!(rc = ready(cur)) && !(rc = HDT_Read(probe, cur->mask, 4, SvUV(ST(0)), (uint8_t)SvUV(ST(1)), &v)))
		sv_setuv_mg(dest(ST(2)), v);
	XSRETURN_IV(rc);
}
XS(xs_write64)
{
	dXSARGS;
	int rc;
	if (items != 3) croak_xs_usage(cv, "addr, bits, val");
	if (!(rc = ready(cur)))
		rc = HDT_Write(probe, cur->mask, 4, SvUV(ST(0)), (uint8_t)SvUV(ST(1)), SvUV(dest(ST(2))));
	XSRETURN_IV(rc);
}
XS(xs_command32)
{
	dXSARGS;
	uint64_t res;
	int rc;
	if (items < 3 || items > 4) croak_xs_usage(cv, "cmd, dataHi, dataLo[, \\$result]");
	if (!(rc = ready(cur)) && !(rc = HDT_ExecuteCommand(probe, cur->mask, (uint8_t)SvUV(ST(0)),
		SvUV(ST(1)) << 32 | (SvUV(ST(2)) & 0xFFFFFFFF))) && items == 4 && SvROK(ST(3))
		&& !(rc = HDT_GetCommandResults(probe, cur->mask, &res)))
		sv_setuv_mg(SvRV(ST(3)), res);
	XSRETURN_IV(rc);
}

static void xs_init(pTHX)
{
	static const struct { const char *name; XSUBADDR_t fn; int any; } subs[] = {
		{ "SE::out", xs_out, 0 }, { "hdtPerl::setnode", xs_select, 0 }, { "hdtPerl::setcore", xs_select, 1 },
		{ "hdtPerl::read_gpr32", xs_read32, 1 }, { "hdtPerl::read_sr32", xs_read32, 2 },
		{ "hdtPerl::read_msr32", xs_read32, 3 }, { "hdtPerl::read_io32", xs_read32, 5 },
		{ "hdtPerl::write_gpr32", xs_write32, 1 }, { "hdtPerl::write_sr32", xs_write32, 2 },
		{ "hdtPerl::write_msr32", xs_write32, 3 }, { "hdtPerl::write_io32", xs_write32, 5 },
		{ "hdtPerl::newqw", xs_newqw, 0 }, { "hdtPerl::read_memory64", xs_read64, 0 },
		{ "hdtPerl::write_memory64", xs_write64, 0 }, { "hdtPerl::execute_hdt_command32", xs_command32, 0 },
	};
	newXS("DynaLoader::boot_DynaLoader", boot_DynaLoader, __FILE__);
	for (size_t i = 0; i < sizeof subs / sizeof subs[0]; i++)
		CvXSUBANY(newXS(subs[i].name, subs[i].fn, __FILE__)).any_i32 = subs[i].any;
}

static int make(engine *e);

/* Runs code (with $SE::arg = arg) in an eval: 1 on success, else 0 with $@ kept. A run whose
 * thread was aborted inside the output callback never came back and left its interpreter unusable
 * (Mono skips the native frames): the next run abandons that interpreter and starts afresh. */
static int run(engine *e, const char *code, const char *arg)
{
	PerlInterpreter *my_perl;
	int ok;
	if ((e->busy || !e->perl) && !make(e)) return 0;
	my_perl = e->perl;
	PERL_SET_CONTEXT(my_perl);
	cur = e;
	e->busy = 1;
	ENTER;
	SAVETMPS;
	if (arg) sv_setpv(get_sv("SE::arg", GV_ADD), arg);
	eval_pv(code, FALSE);
	ok = !SvTRUE(ERRSV) || sv_isa(ERRSV, "SE::Exit");
	if (!ok) {
		strncpy(e->err, SvPV_nolen(ERRSV), sizeof e->err - 1);
		e->err[sizeof e->err - 1] = 0;
	}
	FREETMPS;
	LEAVE;
	e->busy = 0;
	cur = NULL;
	last_code = ok ? 0 : -1;
	return ok;
}

/* A new interpreter for the engine: XS subs, then the prelude. */
static int make(engine *e)
{
	static char a0[] = "", a1[] = "-e", a2[] = "0", *args[] = { a0, a1, a2, NULL };
	PerlInterpreter *my_perl = perl_alloc();
	if (!my_perl) return 0;
	PERL_SET_CONTEXT(my_perl);
	perl_construct(my_perl);
	PL_perl_destruct_level = 1;
	e->perl = my_perl;
	e->busy = 0;
	if (!perl_parse(my_perl, xs_init, 3, args, NULL) && !perl_run(my_perl) && run(e, prelude, NULL)) return 1;
	PERL_SET_CONTEXT(my_perl);
	perl_destruct(my_perl);
	perl_free(my_perl);
	e->perl = NULL;
	return 0;
}

/* ---- entry points ---- */
void *SE_InitScriptEngineEx(const char *lang, int32_t accessLevel)
{
	engine *e;
	(void)accessLevel;
	if (!lang || strcasecmp(lang, "Perl")) return NULL;
	pthread_once(&sys_once, sys_init);
	if (!(e = calloc(1, sizeof *e))) return NULL;
	if (!make(e)) { free(e); return NULL; }
	return e;
}
void *SE_InitScriptEngine(const char *lang) { return SE_InitScriptEngineEx(lang, 0); }

int32_t SE_SetOutputCallback(void *h, se_cb cb, int32_t displayError, int32_t displayWarning)
{
	engine *e = h;
	if (!e) return 0;
	e->cb = cb; e->show_err = displayError; e->show_warn = displayWarning;
	return 1;
}
int32_t SE_ExecuteScriptCommand(void *h, const char *cmd, char *out, int32_t outLen)
{
	if (out && outLen > 0) out[0] = 0;	/* all output goes through the callback */
	return h && cmd ? run(h, cmd, NULL) : 0;
}
int32_t SE_ExecuteScriptFile(void *h, const char *path)
{
	return h && path ? run(h, "SE::run($SE::arg)", path) : 0;
}
int32_t SE_GetLastErrorMessage(void *h, char *buf, int32_t cap)
{
	engine *e = h;
	if (!e || !buf || cap <= 0) return 0;
	strncpy(buf, e->err, (size_t)cap - 1);
	buf[cap - 1] = 0;
	return 1;
}
int32_t SE_GetLastErrorCode(void) { return last_code; }
int32_t SE_CloseScriptEngine(void *h)
{
	engine *e = h;
	PerlInterpreter *my_perl;
	if (!e) return 0;
	if ((my_perl = e->perl) && !e->busy) {	/* an abandoned interpreter is left as it is */
		PERL_SET_CONTEXT(my_perl);
		cur = e;
		perl_destruct(my_perl);
		perl_free(my_perl);
		cur = NULL;
	}
	free(e);
	return 1;
}
