/*
 * Single-operation contract for writing the special scope variables file.
 */
namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface ISpecialScopeVariables
    {
        void CreateSpecialScopeVariablesFile();
    }
}
