/*
 * Declares two callback delegates: a reflector that receives a capture, result type, action member
 * and type and user data, and a handler for invocation state changes.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ActionEngine
{
    public delegate void ActionReflector(
        ActionCapture capture,
        Type resultType,
        MemberInfo actionMember,
        Type actionType,
        object userData);

    public delegate void InvocationStateChanged(ActionInvocation sender);
}
