/*
 * Pairs a region name with an id, and ToString shows the name.
 */
namespace TormeLor
{
    class BSRegion
    {
        public string name;
        public int id;

        public BSRegion(string name, int id){
            this.name = name;
            this.id = id;
        }

        public override string ToString() {
            return this.name;
        }
    }
}
