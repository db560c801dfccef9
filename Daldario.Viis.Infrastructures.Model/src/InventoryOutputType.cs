/*
 * Selects general or detailed inventory output; the explicit values keep the numbers fixed.
 */
namespace Daldario.Viis.Infrastructures.Model
{
    public enum InventoryOutputType
    {
        GeneralInfo = 0, 
        DetailedInfo = 1
    }
}
