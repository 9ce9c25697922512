/*
 * A marker attribute that holds no data and may be placed only on methods.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class SignalReceiverAttribute : Attribute
{
}
