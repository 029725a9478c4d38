/*
 * Base step of the startup chain. A subclass does its work from Start and calls End, which runs
 * the callback that the owning list registered in order to start the next step.
 */
using System;

namespace Assets.Progress
{
    public class AbsProgress
    {
        protected Action m_onEnd;

        public virtual void Start()
        {
        }

        public virtual void End()
        {
            if (this.m_onEnd != null)
            {
                this.m_onEnd();
            }
        }

        public virtual void SetEndCallback(Action _end)
        {
            this.m_onEnd = _end;
        }
    }
}
