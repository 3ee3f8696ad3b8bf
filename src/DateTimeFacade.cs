/*
 * Supplies the current local time through IDateTime by reading DateTime.Now.
 */
using System;

public class DateTimeFacade : IDateTime
{
    public DateTime Now => DateTime.Now;
}
