/*
 * Loads the available VIP cards from the service and publishes them as a price-sorted bindable
 * list. The card the user picks is held in selectedVipCard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;

using cymeNo.Models;
using cymeNo.Data;
using cymeNo.Services;
using cymeNo.Platforms.Android;

namespace cymeNo.ViewModels
{
    public class VipCardsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        VipCardService vipCardService;
        public VipCardsViewModel() 
        {
            vipCardService = new VipCardService();
        }
        /// <summary>
        /// Replaces vipCards only when the service returns at least one card, ordered by ascending
        /// Price. A null or empty result keeps the previous collection and raises no notice.
        /// </summary>
        public async Task GetVipCards()
        {
            List<VipCard> l = await vipCardService.GetVipCards();
            if (l != null && l.Count > 0)
            {                
                vipCards = new ObservableCollection<VipCard>(l.OrderBy(x => x.Price).ToList());
                OnPropertyChanged("vipCards");
            }
        }

        public ObservableCollection<VipCard> vipCards { get; set; }
        /// <summary>
        /// Plain property; changing it raises no notice.
        /// </summary>
        public VipCard selectedVipCard { get; set; }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }
    
}
