/*
 * Menu entry record holding an id, title, screen name and target type; the constructor defaults
 * the target type to this class.
 */
using System;

using Xamarin.Forms;

namespace LorriLin.Code.DTO
{
    public class ItensMenuDTO
    {
        public ItensMenuDTO()
        {
            TargetType = typeof(ItensMenuDTO);
        }
        public int Id { get; set; }
        public string Title { get; set; }
        public Type TargetType { get; set; }
        public string Tela { get; set; }
    }
}
