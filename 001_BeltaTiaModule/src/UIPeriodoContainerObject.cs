namespace BeltaTia.Module
{
}
