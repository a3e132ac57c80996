/*
 * Declares one asynchronous scan method whose task completes with its result as a string.
 */
using System.Threading.Tasks;

namespace LorriLin.Code.Interfaces
{
    public interface IQrCodeScanningService
    {
        Task<string> ScanAsync();
    }
}
