/* Stand-in for Windows' kernel32 unwind-table calls: RtlAddFunctionTable registers a table of
 * RUNTIME_FUNCTION entries for a code range, RtlLookupFunctionEntry finds the entry covering an
 * address. Built by the Il2CppInterop stand-in's project with gcc, loaded as "kernel32.dll". */
#include <stdint.h>
#include <stdlib.h>

typedef struct { uint32_t BeginAddress, EndAddress, UnwindData; } RUNTIME_FUNCTION;
typedef struct TABLE { RUNTIME_FUNCTION *entries; uint32_t count; uint64_t base; struct TABLE *next; } TABLE;

static TABLE *tables;

unsigned char RtlAddFunctionTable(RUNTIME_FUNCTION *functionTable, uint32_t entryCount, uint64_t baseAddress)
{
    TABLE *t = functionTable ? malloc(sizeof *t) : NULL;
    if (!t) return 0;
    *t = (TABLE){ functionTable, entryCount, baseAddress, tables };
    tables = t;
    return 1;
}

RUNTIME_FUNCTION *RtlLookupFunctionEntry(uint64_t controlPc, uint64_t *imageBase, void *historyTable)
{
    (void)historyTable;
    for (TABLE *t = tables; t; t = t->next)
        for (uint32_t i = 0; controlPc >= t->base && i < t->count; i++)
        {
            RUNTIME_FUNCTION *f = &t->entries[i];
            if (controlPc - t->base >= f->BeginAddress && controlPc - t->base < f->EndAddress)
            {
                if (imageBase) *imageBase = t->base;
                return f;
            }
        }
    if (imageBase) *imageBase = 0;
    return 0;
}
