/*
 * Describes a drive parameter's metadata: number, name, enum options, units and type. Version 1
 * adds a tag-validity flag, and the collection holds version-1 entries with lookup by tag and bulk
 * adding.
 */
using System;
using System.Collections.Generic;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IParameterNameInfo
    {
        long PNO { get; set; }
        string Name { get; set; }
        object Enums { get; }
        List<String> EnumValues { get; }
        string Units { get; set; }
        string Type { get; set; }
    }

    public interface IParameterNameInfo1 : IParameterNameInfo
    {
       bool ValidTag { get; set; }
    }

    public interface IParameterNameInfoCollection
    {
        List<IParameterNameInfo1> ParameterList { get; }
        IParameterNameInfo1 GetParameter(long tag);
        void AddParameters(List<IParameterNameInfo1> parameters);
    }

    
}
