namespace Xceed.SSH.Client
{
  /// <summary>
  /// Answers the prompts of a keyboard-interactive authentication request ([RFC4256]): the handler fills
  /// in the Response of each request.
  /// </summary>
  public delegate void KeyBoardInteractiveAuthenticationHandler(
    string userName,
    string name,
    string instruction,
    string languageTag,
    KeyboardInteractiveRequest[] requests );
}
