/* Stand-in for Windows' kernel32 unwind-table calls: RtlAddFunctionTable registers a table of
 * RUNTIME_FUNCTION entries for a code range, RtlLookupFunctionEntry finds the entry covering an
 * address. Built by the Il2CppInterop stand-in's project with gcc, loaded as "kernel32.dll". */
#include <stdint.h>
#include <stddef.h>
#include <stdlib.h>

typedef struct { uint32_t BeginAddress, EndAddress, UnwindData; } RUNTIME_FUNCTION;
typedef struct { RUNTIME_FUNCTION *entries; uint32_t count; uint64_t base; } TABLE;

static TABLE *tables;
static int table_count, table_room;

unsigned char RtlAddFunctionTable(RUNTIME_FUNCTION *functionTable, uint32_t entryCount, uint64_t baseAddress)
{
    if (functionTable == NULL) return 0;
    if (table_count == table_room)
    {
        TABLE *grown = realloc(tables, sizeof(TABLE) * (table_room ? table_room * 2 : 64));
        if (grown == NULL) return 0;
        tables = grown;
        table_room = table_room ? table_room * 2 : 64;
    }
    tables[table_count].entries = functionTable;
    tables[table_count].count = entryCount;
    tables[table_count].base = baseAddress;
    table_count++;
    return 1;
}

RUNTIME_FUNCTION *RtlLookupFunctionEntry(uint64_t controlPc, uint64_t *imageBase, void *historyTable)
{
    (void)historyTable;
    for (int t = 0; t < table_count; t++)
    {
        TABLE *table = &tables[t];
        if (controlPc < table->base) continue;
        uint64_t offset = controlPc - table->base;
        for (uint32_t i = 0; i < table->count; i++)
        {
            RUNTIME_FUNCTION *f = &table->entries[i];
            if (offset >= f->BeginAddress && offset < f->EndAddress)
            {
                if (imageBase) *imageBase = table->base;
                return f;
            }
        }
    }
    if (imageBase) *imageBase = 0;
    return NULL;
}
