/*
 * Selects the export scope: all records, new ones or changed ones.
 */
namespace SolbeTo.Services
{
    public enum WhatToExport
    {
        All = 0,
        New = 1,
        Changes = 2
    }
}
