/*
 * Compression choice for controller contracts: None or DEF.
 */
namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public enum Zip
    {
        None,
        DEF,
    }
}
