/*
 * Pairs an integer Id with one PlantListLoc record, keeping the record by reference, so changes
 * made through either holder of that reference are seen by both.
 */
namespace Galsarel.App.Common
{
    public class PlantListLocComposed
    {
        private int _id;
        private PlantListLoc _plantListLoc;
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public PlantListLoc PlantListLoc
        {
            get
            {
                return _plantListLoc;
            }
            set
            {
                _plantListLoc = value;
            }
        }

        public PlantListLocComposed()
        {
        }

        /// <summary>
        /// Stores the given record reference as is; the parameterless constructor instead leaves Id
        /// at 0 and PlantListLoc null.
        /// </summary>
        public PlantListLocComposed(int id, PlantListLoc plantListLoc)
        {
            _id = id;
            _plantListLoc = plantListLoc;
        }
    }
}
