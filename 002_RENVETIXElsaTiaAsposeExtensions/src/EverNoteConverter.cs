/*
 * Adds nothing to GarsaNo; constructing one only runs its license setup.
 */
namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class EverNoteConverter : GarsaNo
    {
        public EverNoteConverter(){
        }

    }
}
