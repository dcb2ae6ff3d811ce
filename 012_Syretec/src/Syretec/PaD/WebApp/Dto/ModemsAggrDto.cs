/*
 * An immutable pair of a status name and a count, set only through the constructor.
 */
using System;

namespace Syretec.PaD.WebApp.Dto
{
    public class ModemsAggrDto
    {
        public ModemsAggrDto(String status, Int32 count)
        {
            this.Status = status;
            this.Count = count;
        }

        public String Status { get; private set; }

        public Int32 Count { get; private set; }
    }
}
