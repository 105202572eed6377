/*
 * Base JSON shape carrying an id and a last change time.
 */
using System;
namespace zalnetec.awm.WebService.JsonObjects
{
    public class IdJsonObject
    {
        public int Id { get; set; }
        public DateTime LastChange { get; set; }
    }
}
