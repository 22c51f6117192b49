// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace UT
{
using UnityEngine;
public class MailMessage : System.IDisposable
{
    public string Subject { get; set; }
    public string Body { get; set; }
    public MailMessage AddTo(string address) => throw null;
    public MailMessage SetBodyHtml(bool isHtml) => throw null;
    public void Dispose() { }
}
public static class Mail
{
    public static void Compose(MailMessage message, string title) { }
}
}
