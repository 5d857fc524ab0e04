/*
 * Runs a script function as a generator on a background thread and hands its yielded values out
 * through IEnumerator<SValue>. The consumer thread and the generator thread take turns by holding
 * one Mutex, and the _stopped flag says whose turn it is: true means the generator has handed a
 * value back, false means it may run. Start takes the mutex before the thread starts, MoveNext
 * gives the generator one turn and waits for the flag to return, and the generator side calls
 * Wait, SetReturnValue and SetReturn. While the generator holds the turn it registers itself with
 * the Interpreter, which then sends block and function pushes to this object's frame lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace dorritia
{
    public class Coprocess : IEnumerator<SValue>
    {
        /// <summary>
        /// Loop count for NanoSleep, the short spin between polls of the mutex.
        /// </summary>
        protected const int NanoSleepCount = 5;

        protected Interpreter _interpreter;
        protected SFunction _function;
        /// <summary>
        /// Frames this generator runs in, innermost on top; the interpreter uses them as its frames
        /// while the generator has the turn.
        /// </summary>
        protected Stack<SStack> _stacks;
        /// <summary>
        /// Functions entered on this thread, mirrored by Interpreter.PushFunction so the chain can
        /// be pushed back on the next turn.
        /// </summary>
        protected Stack<SFunction> _functionStack = new Stack<SFunction>();
        /// <summary>
        /// Frame of the function body, kept across turns; null until the first Wait.
        /// </summary>
        protected SStack _bodyStack;

        protected Thread _thread;
        protected SValue _returnValue;
        /// <summary>
        /// Starts true so the first MoveNext runs the generator; SetReturnValue and SetReturn
        /// rewrite it.
        /// </summary>
        protected bool _hasNext = true;
        /// <summary>
        /// True while the consumer holds the turn; false lets the generator leave its polling loop
        /// in Wait.
        /// </summary>
        protected bool _stopped;
        protected bool _disposed;
        protected Mutex _mutex = new Mutex();

        public Coprocess(ThreadStart threadDelegate, SFunction function, Interpreter interpreter, Stack<SStack> stacks)
        {
            _interpreter = interpreter;
            _function = function;

            // With captured stacks, the new list copies the interpreter's frames from the
            // outermost up to the parent of the outermost captured frame, then puts the captured
            // frames on top. ToArray lists the top first, so its last item is the outermost
            // captured frame. If that parent is never found, only the interpreter's frames are
            // copied.
            if (stacks != null)
            {
                var array = stacks.ToArray();
                var top = array[array.Length - 1];
                var newStacks = new Stack<SStack>();
                foreach (var s in interpreter.Stacks.Reverse())
                {
                    newStacks.Push(s);
                    if (s == top.ParentStack)
                    {
                        foreach (var o in stacks.Reverse())
                        {
                            newStacks.Push(o);
                        }
                        break;
                    }
                }
                _stacks = newStacks;
            }
            else
            {
                // Without captured stacks the interpreter's frames are copied in the same order:
                // Reverse walks bottom first, so each push rebuilds the original order.
                _stacks = new Stack<SStack>();
                foreach (var s in interpreter.Stacks.Reverse())
                {
                    _stacks.Push(s);
                }
            }
            if (threadDelegate != null)
            {
                // A background thread does not keep the process alive, even when the generator is
                // never drained.
                _thread = new Thread(threadDelegate) { IsBackground = true };
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        public Stack<SStack> Stacks => _stacks;
        internal SFunction Function => _function;
        public Stack<SFunction> FunctionStack => _functionStack;
        public bool IsPropertySetter { get; set; }

        public bool IsStopped
        {
            get
            {
                return _stopped;
            }
            set
            {
                // Setting true takes the mutex for the consumer. Setting false gives up one turn:
                // the mutex is released and then polled until the generator has set _stopped back
                // to true, and the setter returns with the consumer holding the mutex again.
                _stopped = value;
                if (_stopped)
                {
                    _mutex.WaitOne();
                }
                else
                {
                    _mutex.ReleaseMutex();
                    this.NanoSleep();
                    while (true)
                    {
                        _mutex.WaitOne();
                        if (_stopped) { break; }
                        _mutex.ReleaseMutex();
                        this.NanoSleep();
                    }
                }
            }
        }

        public SValue Current => _returnValue;
        object IEnumerator.Current => _returnValue;

        /// <summary>
        /// Called by the consumer, which holds the mutex between turns. A generator that still
        /// waits for its turn is resumed once to unwind as on a return and end its thread; then
        /// the mutex is closed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_hasNext)
            {
                this.IsStopped = false;
            }
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _thread = null;
        }

        /// <summary>
        /// Returns the _hasNext seen before the turn, so a last value sent with hasNext false is
        /// still delivered. Yields of 1 and 2 followed by SetReturnValue(3, false) give true, true,
        /// true, then false at once on the fourth call. An end through SetReturn leaves Current
        /// null and gives false.
        /// </summary>
        public bool MoveNext()
        {
            if (!_hasNext)
            {
                return false;
            }
            var hasNext = _hasNext;
            _hasNext = false;
            this.IsStopped = false;
            if (_returnValue == null)
            {
                return false;
            }
            return hasNext;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Start()
        {
            if (_thread != null)
            {
                // The mutex is taken before the thread starts, so the generator's first Wait
                // blocks until the first MoveNext.
                this.IsStopped = true;
                _thread.Start();
            }
        }

        /// <summary>
        /// Generator-thread side. It hands the turn back, and with hasNext true blocks until the
        /// next MoveNext. With hasNext false the value is the last one and the thread ends.
        /// </summary>
        public void SetReturnValue(SValue returnValue, bool hasNext)
        {
            _returnValue = returnValue;
            _hasNext = hasNext;
            if (hasNext)
            {
                // A suspended body is still running: another call gets a stack of its own.
                _bodyStack.IsRunning = true;
                this.ReleaseMutex();
                this.Wait();
            }
            else
            {
                this.ReleaseMutex();
                _thread = null;
            }
        }

        public void SetReturn()
        {
            // スレッド終了
            _returnValue = null;
            _hasNext = false;
            _stopped = true;
            this.ReleaseMutex();
            _thread = null;
        }

        // スレッド側からよぶメソッド

        public void Wait(bool isFunctionStart = false)
        {
            // Taken before waiting and passed to Polling once the turn is won.
            var lastSyntax = _interpreter.LastSyntax;
            while (true)
            {
                // Polls until the consumer has cleared _stopped; this thread then keeps the mutex
                // for its whole turn.
                _mutex.WaitOne();
                if (!_stopped)
                {
                    break;
                }
                _mutex.ReleaseMutex();
                this.NanoSleep();
            }
            // Once it has the turn, the generator restores its function state and registers
            // itself, so CurrentStack and PushBlock act on its stacks.
            // The body keeps its own stack from one turn to the next.
            _function.PushFunctionState(_interpreter, IsPropertySetter, _bodyStack);
            _bodyStack = _interpreter.CurrentStack;
            _interpreter.PushCoprocess(this);
            if (_disposed)
            {
                // The consumer has stopped: the body unwinds as on a plain return.
                throw new SReturnException((SValue)null);
            }
            // The first Wait at function start skips the debugger poll; later resumes poll with
            // levelUpDown 1 and the coprocess flag set.
            if (!isFunctionStart)
            {
                _interpreter.Polling(lastSyntax, 1, true);
            }
        }

        public void PushStack(SStack stack)
        {
            _stacks.Push(stack);
        }

        public SStack PopStack()
        {
            if (_stacks.Count > 0)
            {
                return _stacks.Pop();
            }
            else
            {
                throw new InvalidOperationException("No stacks exists to pop!");
            }
        }

        public void PushFunction(SFunction function)
        {
            _functionStack.Push(function);
        }

        public void PopFunction()
        {
            if (_functionStack.Count > 0)
            {
                _functionStack.Pop();
            }
            else
            {
                throw new InvalidOperationException("No functions exists to pop!");
            }
        }

        /// <summary>
        /// Marks the consumer's turn before releasing, so the poll in IsStopped sees true as soon
        /// as it gets the mutex.
        /// </summary>
        protected void ReleaseMutex()
        {
            _stopped = true;
            _mutex.ReleaseMutex();
            this.NanoSleep();
        }

        /// <summary>
        /// A brief spin of five integer divisions between mutex polls; callers discard the
        /// quotient.
        /// </summary>
        protected int NanoSleep()
        {
            var x = int.MaxValue;
            for (var i = 0; i < Coprocess.NanoSleepCount; i++)
            {
                x /= i + 1;
            }
            return x;
        }
        /// <summary>
        /// A new frame takes this generator's top frame as its parent; Peek throws when the list is
        /// empty.
        /// </summary>
        internal SStack CreateStackFromBlock(SBlockStatement blockStatement)
        {
            return new SStack(_interpreter.Script, _interpreter, blockStatement)
            {
                ParentStack = _stacks.Peek()
            };
        }

        public override string ToString()
        {
            return $"{_function.Name}:({_function.Line}),{_stacks.Count}Stacks,{_functionStack.Count}Functions";
        }
    }
}
