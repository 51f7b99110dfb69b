/*
 * RefreshTypesDto pairs a string id with a type name, and RefreshType groups such pairs in a list
 * that stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class RefreshTypesDto
    {
        public string ID { get; set; }
        public string Type { get; set; }
    }

    public class RefreshType
    {
        public List<RefreshTypesDto> refreshtype { get; set; }
    }
}
