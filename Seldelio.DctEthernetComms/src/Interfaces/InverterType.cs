/*
 * Lists the drive types the library recognises, including an UNKNOWN member.
 */
namespace Seldelio.DctEthernetComms.Interfaces
{
    public enum InverterType
    {
        AC30V, 
        AC30VLINKnet, 
        AC30PDA, 
        AC30PDALINKnet, 
        AC30EIPS, 
        AC30PNIO,
        AC15_FR1,
        AC15_AC20,        
        UNKNOWN,
        AC30,
        T21X,
        DCT,
        iPDM
    }
}
