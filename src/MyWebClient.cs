using System;
using System.Net;

namespace TormeNia.Main
{
  //A WebClient whose requests time out after the given milliseconds.
  public class MyWebClient : WebClient
  {
    private int timeout;

    public MyWebClient(int timeout)
    {
      this.timeout = timeout;
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
      WebRequest request = base.GetWebRequest(address);
      request.Timeout = timeout;
      return request;
    }
  }
}
