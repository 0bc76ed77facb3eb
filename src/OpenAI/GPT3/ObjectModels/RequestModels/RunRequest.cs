/*
 * Has no members, so a run is created with an empty JSON object as its body.
 */
namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class RunRequest;
