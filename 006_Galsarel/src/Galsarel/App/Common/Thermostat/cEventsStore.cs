/*
 * Groups a gateway's identity with an observable list of cEventData entries. Events starts as an
 * empty collection. This class is not bindable, so its setter swaps in a new collection without
 * telling bindings that still reference the old one.
 */
using System;
using System.Collections.ObjectModel;

namespace Galsarel.App.Common.Thermostat
{
    public class cEventsStore
    {
        public Guid ID_Marker
        {
            get { return _ID_Marker; }       
            set { _ID_Marker = value; }
        }   
        public int PlantID
        { 
            get { return _PlantID; }       
            set { _PlantID = value; }
        } 
        public int GatewayId
        {
            get { return _GatewayId; }       
            set { _GatewayId = value; }
        } 
        public string Name
        {
            get { return _Name; }       
            set { _Name = value; }
        } 
        public ObservableCollection<cEventData> Events
        {
            get { return _Events; }       
            set { _Events = value; }
        }
        
        /// <summary>
        /// Each store gets its own Guid at construction.
        /// </summary>
        private Guid _ID_Marker = Guid.NewGuid();
        private int _PlantID;
        private int _GatewayId;
        private string _Name = "Stop&Go";
        private ObservableCollection<cEventData> _Events = new ObservableCollection<cEventData>();

        public cEventsStore()
        {
        }
        
    }
}
