/*
 * Shows the driver's delivery addresses as pins on the map each time the page appears. Addresses
 * and an error string come from SuporteBLL. On error, the map is centred on the device's current
 * position, or on fixed coordinates when none is available. Otherwise, the region and radius are
 * computed from the list and one pin is added per address. Exceptions are only written to the
 * console.
 */
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmMapa : ContentPage
    {
        SuporteBLL suporte = new SuporteBLL();

        public frmMapa()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Mapa;

            // Runs on every appearance; the pins are laid again from the current addresses.
            CarregaEnderecosNoMapa();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void CarregaEnderecosNoMapa()
        {
            try
            {
                // Cleared first so that repeated appearances do not stack duplicate pins.
                Mapa.Pins.Clear();
                var sErro = "";
                var rotaOtimizada = false;

                List<ViewEnderecosMapaDTO> listaEnderecos = suporte.Mapa_Retorna_Enderecos(out sErro, out rotaOtimizada);

                //Se tiver erro, coloca sua localização como centro do mapa
                if (sErro != "")
                {

                    // Awaited so that clsVG.LatitudeAtual and LongitudeAtual are read only after
                    // this call finishes.
                    await DorvaLorDAL.PegaLocalizacao(true);

                    // A null value becomes "0", which leads to the fallback below. Parsing with
                    // the invariant culture expects a dot decimal, so "-23.5" parses, while a
                    // comma form throws and is caught below.
                    var Latitude = clsVG.LatitudeAtual ?? "0";

                    var Longitude = clsVG.LongitudeAtual ?? "0";

                    var DoubleLatitude = double.Parse(Latitude, CultureInfo.InvariantCulture);
                    var DoubleLongitude = double.Parse(Longitude, CultureInfo.InvariantCulture);
                    var Distancia = 500;

                    // If either coordinate is zero, fixed coordinates with a 1000 m radius are
                    // used instead of the 500 m view around the device.
                    if (DoubleLatitude == 0 || DoubleLongitude == 0)
                    {
                        DoubleLatitude = -23.5503099;
                        DoubleLongitude = -46.6363896;
                        Distancia = 1000;
                    }

                    Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(DoubleLatitude, DoubleLongitude), Distance.FromMeters(Distancia)));


                }
                else //carrega os pontos no mapa
                {

                    ViewRegiaoeDistancia objReturn = new ViewRegiaoeDistancia();

                    // The computed region replaces the empty instance created above and centres
                    // the map on all the addresses.
                    objReturn = suporte.Mapa_Calcula_Regiao_e_Distancia(listaEnderecos);

                    Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(objReturn.Latitude, objReturn.Longitude), Distance.FromMeters(objReturn.DistanciaEmMetros)));

                    foreach (var dado in listaEnderecos)
                    {
                        Pin pinVisit = new Pin
                        {
                            Type = PinType.Place,
                            Position = new Position(dado.latitudeMapa, dado.longitudeMapa),
                            Label = dado.sdescricao,
                            Address = dado.slogradouro + (dado.scomplogradouro.Trim() != "" ? " C: " + dado.scomplogradouro : "")
                        };
                        Mapa.Pins.Add(pinVisit);

                    }

                }

            }
            catch (Exception exa)
            {
                // Errors are only logged, so the map can be left with its pins already cleared.
                Console.WriteLine(exa.Message);
            }
        }

    }

}
