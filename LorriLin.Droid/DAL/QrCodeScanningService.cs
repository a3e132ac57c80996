/*
 * Opens the ZXing camera scanner with on-screen prompts and returns the decoded barcode text, or
 * an empty string when the scan gives no result.
 */
using LorriLin.Code.Interfaces;
using System.Threading.Tasks;
using ZXing.Mobile;

namespace LorriLin.Droid.DAL
{
    /// <summary>
    /// Classe responsável pela captura do código de barras no Android
    /// </summary>
    public class QrCodeScanningService : Code.Interfaces.IQrCodeScanningService
    {
        public async Task<string> ScanAsync()
        {
            var options = new MobileBarcodeScanningOptions();
            var scanner = new MobileBarcodeScanner
            {
                TopText = "Aproxime a câmera do código de barra",
                BottomText = "Toque na tela para focar",
            };

            var scanResult = await scanner.Scan(options);

            // A null scan result becomes an empty string, so callers get a string instead of null.
            return scanResult != null ? scanResult.Text : string.Empty;
        }
    }
}
