/*
 * One requested tool call: the function name and its arguments as JSON text.
 */
namespace Selmerel.Core.AI.Tools;

public class FunctionDefinition
{
    public string? Name { get; set; }
    public string? Arguments { get; set; }
}
