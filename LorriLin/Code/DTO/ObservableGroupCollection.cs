/*
 * Wraps one LINQ grouping as an observable collection: the base constructor copies the group's
 * items, and the group key is kept read-only.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace LorriLin.Code.DTO
{
    public class ObservableGroupCollection<S, T> : ObservableCollection<T>
    {
        private readonly S _key;
       
        public ObservableGroupCollection(IGrouping<S, T> group)
            : base(group)
        {
            _key = group.Key;
        }
      
        public S Key
        {
            get { return _key; }
        }
      
    }
}
