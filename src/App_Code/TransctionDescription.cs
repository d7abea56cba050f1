namespace BusinessLogicLayer
{
    // The margin import pages create one and use no member of it.
    public class TransctionDescription
    {
    }
}
