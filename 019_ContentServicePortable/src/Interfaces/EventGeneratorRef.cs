/*
 * Mutable holder, so an event generator can be supplied or swapped after construction.
 */
using DalraRex;
using Portable.Core.Models;


namespace ContentService.Portable.Interfaces
{
    public class EventGeneratorRef
    {
        public EventGeneratorRef() { }

        public IContentServiceEventGenerator EventGenerator { get; set; }
    }

}
