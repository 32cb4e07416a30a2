/*
 * Static helpers for a native host that works with zero-terminated byte strings and opaque object
 * handles. String routines copy, join, duplicate and count bytes; TranslateFormat rewrites
 * printf-style format strings, and TranslatedFormatSize gives a buffer size for its output.
 * Interop entry points turn handles into managed objects through GetSavedObject, register new
 * objects with SaveObject, and report failures through ReturnException or GetInnerException. A
 * second group edits machine.config files to register compilers for two file extensions. The rest
 * covers WinForms access, a thread-local slot for decimal context, and bit-count and compare
 * helpers for multiword Bigint values.
 */
using System;
using  System.Collections.Generic;
using  System.Runtime.InteropServices;
using  System.Collections;

using  unsigned = System.UInt32;


namespace Telsalin.Shared
{
    partial class Module1
    {
        /// <summary>
        /// Copies src into dst up to and including the terminator and returns the bytes written,
        /// terminator counted; copying "ab" writes 'a','b',0 and returns 3.
        /// </summary>
        unsafe internal static uint astrcpy(byte* dst, byte* src)
        {
            byte*  d = dst;
            byte   c;

            // The terminator stops the loop before it is copied, so it is written separately after
            // the loop.
            while ((c = *src++) != 0)
                *d++ = c;
            *d  = 0;

            return (uint)((d - dst)+1);
        }


        /// <summary>
        /// Appends src to the end of the string already in dst and returns the length of the joined
        /// string plus one. With dst "ab" and src "cd", d stops at offset 2, astrcpy returns 3, end
        /// lands on offset 4 and the result is 5.
        /// </summary>
        unsafe internal static		uint astrcat(byte* dst, byte* src)
        {
        	byte* 	d = dst;
        
        	while (*d != 0)
        		d++;
                
            // astrcpy counts the terminator, so subtracting 1 leaves end pointing at the new
            // terminator of the joined string.
            byte* end  = d + astrcpy(d,src) - 1;

        	return (uint)((end - dst) + 1);
        
        }
        /// <summary>
        /// Appends s2 after the terminator position of s1 and returns the start of s1; the second
        /// loop copies s2's terminator before it stops.
        /// </summary>
        unsafe internal static		byte* gstrcat (byte* s1,byte* s2)   {

        	byte* result = s1;
        	while (*s1 != 0)
        		++s1;
        	while ((*s1++ = *s2++)>0)
        		;
        	return result;
        }


        /// <summary>
        /// The do-while stores the byte before testing it, so the terminator of s2 is copied too;
        /// returns the start of s1.
        /// </summary>
        unsafe internal static byte* gstrcpy (byte* s1,byte* s2)

        {
        	byte*    dest = s1;
        
        	do
        	*s1++ = *s2;
        	while (*s2++ != '\0');

        	return dest;
        }

        unsafe internal static byte* gstrncpy(byte* s1,byte* s2,unsigned count)
        {
            return strncpy(s1,s2,count);
        }

        /// <summary>
        /// Writing zero at dst[len-1] after strncpy leaves dst terminated within len bytes, cutting
        /// src short if it is longer.
        /// </summary>
        unsafe internal static byte* gstrncpy0 (byte* dst,byte* src,unsigned len)
        {
        	strncpy(dst,src,len);
        	*(dst + len-1) = 0;
        	return dst;
        }
        /// <summary>
        /// Counts every '%' byte, so "%%" counts as two; TranslatedFormatSize uses the same count
        /// to size its buffer.
        /// </summary>
        unsafe internal static		unsigned CountPercents (byte* fmt)
        {
        	byte* 	p;
        	byte  c;
        	unsigned   n;
        
        	n = 0;
        	p = fmt;
        	while ((c = *p++) != 0)
        		n += (c == '%' ? 1u : 0);
        	return n;
        
        
        }
    
        /// <summary>
        /// Classifies one format byte: a conversion letter, or '%' for "%%", ends a specification
        /// (QUAL_TYPE); a size modifier is QUAL_LENGTH; digits, flags, '.' and anything else are
        /// QUAL_NONE and are copied through unchanged.
        /// </summary>
        internal static		 QUALIFIER FormatQualifier (byte gc)
        {
        	switch ((char)gc)
        	{
        	  case '%': case 'A': case 'E': case 'F': case 'G': case 'X':
        	  case 'a': case 'c': case 'd': case 'e': case 'f': case 'g':
        	  case 'i': case 'n': case 'o': case 'p': case 's': case 'u': case 'x':
        		return QUALIFIER.QUAL_TYPE ;
        
        	  case 'L': case 'h': case 'j': case 'l': case 't': case 'z':
        		return QUALIFIER.QUAL_LENGTH ;
        
        	  default : 		break;
        	}

            return QUALIFIER.QUAL_NONE;
        }

        /// <summary>
        /// Copies the format string at from into out and rewrites each specification. "%jd" becomes
        /// "%I64d", "%ls" and "%lc" lose their 'l', and everything else is copied as is. out must
        /// be large enough, for example as sized by TranslatedFormatSize.
        /// </summary>
        unsafe internal static void TranslateFormat(byte* @out, byte* from)
        {
        	byte* 	f = from;
        	byte* 	p;
        	byte* 	s;
        	byte  c;

        	// An empty format still gets its terminator written before returning.
        	if ((*@out = *f) == 0)
        		return;
        	do {
        		if ('%' == *f) {

        /* found format specification */

        			p = f + 1;
        			// The byte after '%' is copied first; if it is the terminator the output is
        			// complete.
        			if ((*++@out = *p) == 0)
        				break;

        			// Walks the specification: each pass looks at *p, and on a non-ending byte
        			// copies the next byte and moves on.
        			for (;;) {
        				c = *p;
        				QUALIFIER q = FormatQualifier(c);
        				if (q == QUALIFIER.QUAL_TYPE)
        					break;
        				if (q == QUALIFIER.QUAL_LENGTH) {
        					// A doubled modifier such as "ll" or "hh" ends the scan here; the
        					// outer loop then copies the rest as plain text.
        					if (c == p[1])
        						break;
        					// out points at the copied 'j', so the three writes replace it with
        					// "I64" and leave out on '4' for the outer loop's next pre-increment.
        					if (c == 'j') {
        						/* %j becomes %I64 */
        						*@out++ = (byte)'I';
        						*@out++ = (byte)'6';
        						*@out = (byte)'4';
        						break;
        					}
        					if (c != 'l')
        						break;
        					// For 'l', looks ahead to the conversion letter. If none is found
        					// before the terminator, the inner loop keeps copying byte by byte.
        					for (s = p + 1; *s != 0; s++)
        						if (FormatQualifier(*s) == QUALIFIER.QUAL_TYPE)
        							break;
        					if (*s != 0) {
        						/* %lc and %ls lose the l */
        						if (*s == 'c' || *s == 's')
        							@out--;
        						// Stepping out back one place lets the next outer write land on
        						// the 'l', so "%ls" comes out as "%s".
        						break;
        					}
        				}
        				if ((*++@out = *++p) == 0)
        					break;
        			}
        			// f moves to the last byte already handled, so the outer loop's pre-increment
        			// resumes just after the specification.
        			f = p;
        			if (*f == 0)
        				break;
        		}
        	} while ((*++@out = *++f) != 0);
        }
        
        /// <summary>
        /// Returns the string length plus terminator, plus three bytes per '%', plus one. For
        /// "%jd": n=4 and m=1, giving 8, which covers the 6 bytes of "%I64d".
        /// </summary>
        unsafe internal static unsigned TranslatedFormatSize(byte* fmt)
        {
        	byte* p = fmt;
        	byte* 	s;
        	byte  c;
        	unsigned   n, m;
        
        	while (*p++ != 0)
        		;

            // p has moved one past the terminator, so n counts the terminator.
            n = (uint)(p - fmt);
        	m = 0;
        	s = fmt;
        	if ((c = *s) != 0)
        		while ((c = *s++) != 0)
        			m += (c == '%' ? 1u : 0);
        	return n + m*3 + 1;
        }
        unsafe internal static int gatol(byte* cp)
        {
        	return atol(cp);
        }

        unsafe internal static int gatoi(byte* cp)
        {
        	return atoi(cp);
        }

 
        unsafe internal static byte* gitoa(int value,byte* str,int radix)
        { return itoa(value,str,radix); }
        unsafe internal static byte* gltoa(int value,byte* str,int radix)
        { 
            return ltoa(value,str,radix); 
        }

        /// <summary>
        /// errno is cleared first so the caller can tell a range error set by this call from one
        /// left over from earlier.
        /// </summary>
        unsafe internal static double gstrtod(byte* cp,byte** ep)
        {
            *_errno() = 0;
            return strtod(cp,ep);
        }
        
        unsafe internal static uint gstrtoul(byte* cp,byte** ep,int @base)
        { 
            return strtoul(cp,ep,@base); 
        }

        unsafe internal static int gstrtol(byte* cp,byte** ep,int @base)
        { 
            return strtol(cp,ep,@base); 
        }

        /// <summary>
        /// Delegates to strtoul and returns its result as a ulong.
        /// </summary>
        unsafe internal static ulong gstrtoumax(byte* cp,byte** ep,int @base)
        { 
            return strtoul(cp,ep,@base); 
        }


        /// <summary>
        /// Duplicates s into a malloc'd buffer of its exact length plus terminator, or returns null
        /// if malloc does; the caller owns the copy.
        /// </summary>
        unsafe internal static byte* gstrdup (byte* s)
        {
        	byte*    new_;
        
        	byte* t = s;

            while (*t++ !=0)
                ;

        	if ((new_ = (byte*)malloc((unsigned)(t - s))) != null) {
        		byte* p = s;
        		byte* a = new_;
        
        		while ((*a++ = *p++) != 0)
        			;
        	}
        
        	return new_;
        }


        internal static void dummy()
        {
        }


        internal static unsigned CurrentThreadId()   /* Get the id of this thread */
        {
            return GetCurrentThreadId();
        }

        /// <summary>
        /// Stores a saved-object handle for result in the map, or null when there is no result.
        /// </summary>
        unsafe internal static void SetRequestResult(ThreadMap* map, object result)
        {
            void* p;
            if (result != null)
                p = SaveObject(result);
            else
                p = null;
            map->result = p;
        }

        /// <summary>
        /// Records the exception as a saved handle with etype 90, or clears both fields when e is
        /// null.
        /// </summary>
        unsafe internal static void SetRequestException(ThreadMap* map, Exception e)
        {
            if(e!=null)
            {
                map->exception = SaveObject(e);
                map->etype = 90;
            }
            else
            {
                map->exception = null;
                map->etype = 0;
            }
        }

        /// <summary>
        /// Wraps the host's ThreadMap in a ThreadSync and keeps its saved handle in map-&gt;ID,
        /// which _AbortNetThread later releases. Always returns 1.
        /// </summary>
        unsafe internal static int _CreateNetThread(sTelsalinInterfaces* sdyalog, void* vp)
        {
            object  tsync;

            tsync = new ThreadSync(sdyalog,(ThreadMap*)vp);

            ((ThreadMap*)vp)->ID = SaveObject(tsync);

            return 1;
        }


        /// <summary>
        /// Takes the ThreadSync out of the saved-object table and clears map-&gt;ID before
        /// aborting, so the map no longer refers to the deleted handle. Returns whatever Abort
        /// returns.
        /// </summary>
        unsafe internal static int _AbortNetThread(void* vp, int del)
        {
            object tsync = DeleteSavedObject(((ThreadMap*)vp)->ID);
            ((ThreadMap*)vp)->ID = null;
            return ((ThreadSync)tsync).Abort(del);
        }





        /// <summary>
        /// Sorts handles by the type's comparison operators and returns the order as indices, not
        /// handles. The first element's type supplies op_LessThan or op_GreaterThan, depending on
        /// up, and also the reverse operator. Any exception becomes the ReturnException result;
        /// otherwise the result is 0.
        /// </summary>
        unsafe internal static int _SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, uint len, int up)
        {
            try {
                // With one element the single entry is set to null; with zero, nothing is touched.
                if (len >= 2) {
                    object[]  o = new object[len];
                    int[]     ix = new int[len];
                    System.Type[] operandTypes = new System.Type[2];
                    int i = 0;
                    while (i < len) {
                        ix[i] = i;
                        o[i] = GetSavedObject(handles[i]);
                        ++i ;
                    }

                    operandTypes[0] = o[0].GetType();
                    operandTypes[1] = operandTypes[0];
                    Telsalin.RefComparer rc = new Telsalin.RefComparer(o, operandTypes[0].GetMethod(up != 0 ? "op_LessThan" : "op_GreaterThan", operandTypes)
                        , operandTypes[0].GetMethod(up == 0 ? "op_LessThan" : "op_GreaterThan", operandTypes));
                    System.Array.Sort(ix,rc);
                    // Overwrites the start of the handles buffer with the sorted positions as
                    // 32-bit ints, so the caller reads back a permutation of 0..len-1.
                    System.Runtime.InteropServices.Marshal.Copy(ix, 0, (IntPtr)(void*)handles, (int)len);
                } else if (len ==1)
                    (*handles) = null;
            } catch (Exception any) {
                return ReturnException(sdyalog, any);
            }
            return 0;
        }


        /// <summary>
        /// Returns a saved handle to a fresh enumerator, or null when the object is not
        /// IEnumerable.
        /// </summary>
        unsafe internal static void* _EnumeratorCreate(void* handle)
        {
            object o = GetSavedObject(handle);
            void* result = null;
            if (o is System.Collections.IEnumerable enumerable)
                result = SaveObject(enumerable.GetEnumerator());

            return result;
        }


        /// <summary>
        /// Advances the enumerator by one. On an item it writes the converted value to lp; at the
        /// end lp is left unchanged and 0 is still returned. Exceptions go to ReturnException.
        /// </summary>
        unsafe internal static int _EnumeratorGetNext(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
        {
            try {
                System.Collections.IEnumerator e = (System.Collections.IEnumerator)GetSavedObject(handle);

                if (e.MoveNext())
                    *((int*)lp) = ObjectToPock(sdyalog, e.Current);
            } catch (Exception any) {
                return ReturnException(sdyalog, any);
            }
            return 0;
        }
        /// <summary>
        /// Drains the rest of the enumerator from its current position and converts the items once,
        /// as a single array. If MoveNext or Current throws, lp is not written.
        /// </summary>
        unsafe internal static int _EnumeratorGetAll(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
        {
            System.Collections.IEnumerator e = (System.Collections.IEnumerator)GetSavedObject(handle);

            System.Collections.ArrayList a = new System.Collections.ArrayList(16);
            try {
                while (e.MoveNext())
                    a.Add(e.Current);
            } catch (Exception any) {
                return ReturnException(sdyalog, any);
            }
            *((int*)lp) = ObjectToPock(sdyalog, a.ToArray());

            return 0;
        }


        /// <summary>
        /// Get-or-create: returns the first child whose Name compares equal, using String.Compare
        /// (case-sensitive, culture-aware), or else appends a new empty element with that name.
        /// </summary>
        internal static System.Xml.XmlNode GetNamedChild(System.Xml.XmlDocument Doc, System.Xml.XmlNode top, string name)
        {
            int i;
            System.Xml.XmlNodeList children;

            children = top.ChildNodes;
            for (i = 0; i < children.Count; ++i) {
                if (0 == String.Compare(children.Item(i).Name, name))
                    return children.Item(i);
            }

            System.Xml.XmlNode n = Doc.CreateElement(name);
            top.AppendChild(n);
            return n;
        }

        internal static System.Xml.XmlAttribute getAttribute(System.Xml.XmlNode node, string name)
        {
            return node.Attributes[name];
        }
        internal static System.Xml.XmlNode GetConfigurationNode(System.Xml.XmlDocument Doc, string name)
        {
            System.Xml.XmlNode configNode = GetNamedChild(Doc, Doc, "configuration");
            return GetNamedChild(Doc, configNode, name);
        }
        /// <summary>
        /// Walks to configuration/root/compilers, creating each missing level. For "system.web" a
        /// compilation level is inserted, giving configuration/system.web/compilation/compilers;
        /// forceDebugOn relies on that parent.
        /// </summary>
        internal static System.Xml.XmlNode GetCompilersNode(System.Xml.XmlDocument Doc, string root)
        {
            System.Xml.XmlNode configNode = GetNamedChild(Doc, Doc, "configuration");
            System.Xml.XmlNode r = GetNamedChild(Doc, configNode, root);
            if (0 == String.Compare(root, "system.web"))
                r = GetNamedChild(Doc, r, "compilation");
            return GetNamedChild(Doc, r, "compilers");
        }

        /// <summary>
        /// Fills in language, extension and type on the given compiler element, or on a new one
        /// when it is null. Appending an attribute replaces any existing one of the same name, and
        /// appending an element that is already a child moves it to the end. Always returns 1.
        /// </summary>
        internal static int AddOneCompiler(System.Xml.XmlDocument Doc, System.Xml.XmlNode compilers, System.Xml.XmlNode compiler, string extension)
        {
            if (null == compiler)
                compiler = Doc.CreateElement("compiler");

            System.Xml.XmlAttribute att;
            att = Doc.CreateAttribute("language");
            att.Value = "telsalin";
            compiler.Attributes.Append(att);


            att = Doc.CreateAttribute("extension");
            att.Value = extension;
            compiler.Attributes.Append(att);

            att = Doc.CreateAttribute("type");
            att.Value = "Telsalin.Compiler.TelsalinCodeProvider,dyalogprovider,Version=11.0.1.0,Culture=neutral,PublicKeyToken=eb5ebc232de94dcf";
            compiler.Attributes.Append(att);

            compilers.AppendChild(compiler);

            return 1;
        }

        /// <summary>
        /// Looks for a compiler entry whose language and extension already match, and reuses the
        /// first one found so repeated runs refresh it rather than add duplicates.
        /// </summary>
        internal static int AddCompilerForExtension(System.Xml.XmlDocument Doc, string root, string ext)
        {
            System.Xml.XmlNode compilers, compiler;
            System.Xml.XmlNodeList children;

            compilers = GetCompilersNode(Doc, root);

            children = compilers.ChildNodes;
            compiler = null;
            int i = 0;
            if (i < children.Count) {
                do {
                    if (0 == String.Compare(children.Item(i).Name, "compiler")) {
                        System.Xml.XmlAttribute a;
                        a = children.Item(i).Attributes["language"];
                        System.Xml.XmlAttribute e;
                        e = children.Item(i).Attributes["extension"];
                        if (0 == String.Compare(a.Value, "telsalin") && 0 == String.Compare(e.Value, ext))
                            compiler = children.Item(i);
                    }
                    i++;
                } while (i < children.Count && null == compiler);
            }
            AddOneCompiler(Doc, compilers, compiler, ext);
            return 1;
        }

        /// <summary>
        /// Sets debug="true" on the compilation element that GetCompilersNode creates as the parent
        /// of compilers, adding the attribute if it is absent.
        /// </summary>
        internal static int forceDebugOn(System.Xml.XmlDocument Doc)
        {
            System.Xml.XmlNode compilers, compilation;
            compilers = GetCompilersNode(Doc, "system.web");
            compilation = compilers.ParentNode;
            System.Xml.XmlAttribute att;
            att = compilation.Attributes["debug"];
            if (null == att) {
                att = Doc.CreateAttribute("debug");
                compilation.Attributes.Append(att);
            }
            att.Value = "true";
            return 1;
        }

        /// <summary>
        /// Sets userName="SYSTEM" on configuration/system.web/processModel, creating the nodes and
        /// attribute as needed.
        /// </summary>
        internal static int forceSystemImpersonate(System.Xml.XmlDocument Doc)
        {
            System.Xml.XmlAttribute att;
            System.Xml.XmlNode pm_node;
            System.Xml.XmlNode configNode = GetNamedChild(Doc, Doc, "configuration");
            System.Xml.XmlNode root = GetNamedChild(Doc, configNode, "system.web");
            pm_node = GetNamedChild(Doc, root, "processModel");
            att = pm_node.Attributes["userName"];
            if (null == att) {
                att = Doc.CreateAttribute("userName");
                pm_node.Attributes.Append(att);
            }
            att.Value = "SYSTEM";
            return 1;
        }

        /// <summary>
        /// Loads the file, registers both extensions under both system.web and system.codedom,
        /// applies the debug settings when debug is nonzero, and saves to the same path. Exceptions
        /// from loading or saving reach the caller.
        /// </summary>
        internal static int AddSupportToConfigFile(string file, int debug)
        {
            System.Xml.XmlDocument Doc = new System.Xml.XmlDocument();
            // With no resolver, Load fetches no external resources referenced by the document.
            Doc.XmlResolver = null;
            Doc.Load(file);

            AddCompilerForExtension(Doc, "system.web", ".apl");
            AddCompilerForExtension(Doc, "system.web", ".dws");
            AddCompilerForExtension(Doc, "system.codedom", ".apl");
            AddCompilerForExtension(Doc, "system.codedom", ".dws");

            if (debug != 0) {
                forceDebugOn(Doc);
                forceSystemImpersonate(Doc);
            }


            Doc.Save(file);
            return 1;
        }



        /// <summary>
        /// Collects machine.config from the config folder of each install subdirectory whose name
        /// starts with "v2"; the array grows by one per hit and stays empty when none match.
        /// </summary>
        internal static System.IO.FileInfo[] GetInstalledConfigFiles(int is64bit)
        {
            System.IO.FileInfo[] result = new System.IO.FileInfo[0];

            System.IO.DirectoryInfo[] nets = GetNetInstallDir(is64bit).GetDirectories("v2*");
            int i;
            for (i = 0; i < nets.Length; ++i) {
                System.IO.FileInfo[] fi;
                System.IO.DirectoryInfo[] x = nets[i].GetDirectories("config");
                if (1 == x.Length) {
                    fi = x[0].GetFiles("machine.config");
                    if (fi.Length == 1) {
                        System.IO.FileInfo[] n = new System.IO.FileInfo[result.Length + 1];
                        result.CopyTo(n, 0);
                        n[result.Length] = fi[0];
                        result = n;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Patches every found machine.config with debug settings on. Any exception returns 0, and
        /// files already saved by then stay changed.
        /// </summary>
        internal static int _AddAPLSupport(int is64bit)
        {
            System.IO.FileInfo[] fil;

            try {
                fil = GetInstalledConfigFiles(is64bit);
                for (int i = 0; i < fil.Length; ++i)
                    AddSupportToConfigFile(fil[i].FullName, 1);

            } catch (Exception) {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// hInstall is ignored; this entry and AddAPLSupport64 differ only in the is64bit flag they
        /// pass.
        /// </summary>
        unsafe internal static int AddAPLSupport(void* hInstall)
        {
            return _AddAPLSupport(0);
        }

        unsafe internal static int AddAPLSupport64(void* hInstall)
        {
            return _AddAPLSupport(1);
        }




        // Forms support 
        internal static int WinFormsGetControlHandle(Object o)
        {
            // Reading Handle creates the native window if it does not exist yet; non-controls give
            // 0.
            System.Windows.Forms.Control a = o as System.Windows.Forms.Control;
            return a != null ? a.Handle.ToInt32() : 0;
        }

        /// <summary>
        /// ThrowException mode lets unhandled UI-thread exceptions propagate instead of going to
        /// the ThreadException event. WinForms accepts this setting only before the first window is
        /// created.
        /// </summary>
        internal static void WinForms_Init()
        {
            System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.ThrowException);
        }
        internal static void MBox(string s)
        {
            System.Windows.Forms.MessageBox.Show(s);
        }

        /// <summary>
        /// Saving the object keeps it reachable after this call returns, so the thunks value stays
        /// backed by a live object.
        /// </summary>
        unsafe internal static int GetDelegateThunks(sTelsalinInterfaces* sdyalog)
        {
            ToTelsalinDelegates t = new ToTelsalinDelegates(sdyalog);
            SaveObject(t);
            return t.thunks;
        }

        /// <summary>
        /// Returns a normal GCHandle as a raw pointer, which keeps the object alive;
        /// GetThunksFromSavedDelegate reads it back, and this code does not free the handle.
        /// </summary>
        unsafe internal static void* GetDelegate(sTelsalinInterfaces* sdyalog)
        {
            ToTelsalinDelegates t = new ToTelsalinDelegates(sdyalog);
            GCHandle h = GCHandle.Alloc(t);
            return (void*)(IntPtr)h;
        }

        unsafe internal static int GetThunksFromSavedDelegate(void* i)
        {
            GCHandle t = (GCHandle)(IntPtr)i;
            return (t.Target as ToTelsalinDelegates).thunks;
        }

        /// <summary>
        /// GetIUnknownForObject returns an IUnknown that has already been AddRef'd, so the caller
        /// owns one reference. Returns 0 on success or a failure HRESULT otherwise.
        /// </summary>
        unsafe internal static int _NetControlGetIUnknown(sTelsalinInterfaces* sdyalog, void* handle, IUnknown** ptr)
        {
            IntPtr  rp = Marshal.GetIUnknownForObject(GetSavedObject(handle));
            void* p = rp.ToPointer();
            *(void**)ptr = p;
            return p != null ? 0 : unchecked((int)0x80004005);
        }


        /// <summary>
        /// Resolves name to a type, builds an instance with the first constructor FindMatch accepts
        /// for args, and wraps it in a TelsalinControlContainer. Returns the container's saved
        /// handle and passes the inner object's handle out through pInner.
        /// </summary>
        unsafe internal static void* _NetControlLoad(sTelsalinInterfaces* sdyalog, void* ac, byte* name, LOCALP* args, void** pInner)
        {
            int a;
            System.Reflection.ConstructorInfo[] rgo;
            object o = null;
            Type t;
            void* p = null;


            t = _IsType(ac, name);
            *pInner = null;
            if (null != t) try {
                    a = -1;
                    rgo = t.GetConstructors();
                    a = FindMatch(sdyalog, rgo, args, 1);
                    // When no constructor matches, o stays null and the container is still created
                    // and saved around a null control.
                    if (a >= 0) {
                        object[] pa = CoerceParameters(sdyalog, rgo[a], args);
                        o = rgo[a].Invoke(pa);
                    }

                    TelsalinControlContainer c = new TelsalinControlContainer(o as System.Windows.Forms.Control);

                    void* pc = SaveObject(o);
                    p = SaveObject(c);
                    *pInner = pc;
                } catch (Exception any) {
                    GetInnerException(any);
                }

            return p;
        }



        /// <summary>
        /// Returns the result of _finite: nonzero for a finite value, 0 for infinity or NaN.
        /// </summary>
        internal static int IsFinite(double d)
        {
            return Shared.Module1._finite(d);
        }
        unsafe internal static void debug_print_decf(byte* msg, apldecf128 x)
        {
            return;
        }
        unsafe internal static void debug_decf(apldecf128* p)
        {
            apldecf128 x = *p;		/* Want to see it in watchpoint window for debugging */
        }








        /// <summary>
        /// Stores the context pointer in this thread's TLS slot; decf_thread_init must have
        /// allocated the slot first.
        /// </summary>
        unsafe internal static void SetDecfThreadContext(decf_thread_context* context)
        {
            TlsSetValue(decfTlsIndex, context);
        }


        /// <summary>
        /// Allocates the TLS slot for the decimal context once; the flag is set before TlsAlloc, so
        /// only the first call reaches it. Returns false when that call gets the allocation failure
        /// value.
        /// </summary>
        internal static bool decf_thread_init()
        {
            if (decfTlsAllocated == 0) {
                decfTlsAllocated = 1;
                decfTlsIndex = TlsAlloc();
                if (decfTlsIndex == 0xFFFFFFFF)
                    return false;
            }
            return true;
        }


        unsafe internal static void* AllocateNothing(unsigned size)
        {
            return null;
        }
        /// <summary>
        /// Counts leading zero bits by halving the search window. For x=0xF00: the top 16 bits are
        /// zero (i=16, x=0x0F000000), the next 8 are not, the next 4 are (i=20, x=0xF0000000), and
        /// the rest are set, giving 20. x=0 gives 32.
        /// </summary>
        internal static int HighZeroBits(unsigned x)
        {
            int i = 0;

            if (0u == (x & 0xFFFF0000)) {
                i = 16;
                x <<= 16;
            }
            if (0u == (x & 0xFF000000)) {
                i += 8;
                x <<= 8;
            }
            if (0u == (x & 0xF0000000)) {
                i += 4;
                x <<= 4;
            }
            if (0u == (x & 0xC0000000)) {
                i += 2;
                x <<= 2;
            }
            if (0u == (x & 0x80000000)) {
                ++i;
                if (0u == (x & 0x40000000))
                    return 32;
            }

            return i;
        }
        /// <summary>
        /// Counts trailing zero bits and shifts *y right by that many, so a nonzero *y becomes odd.
        /// x=12 takes the fast path, giving *y=3 and 2; x=0x100 gives *y=1 and 8; x=0 returns 32
        /// and leaves *y as is.
        /// </summary>
        unsafe internal static int LowZeroBits(unsigned* y)
        {
            unsigned x;
            int k;

            x = *y;
            if (0 != (x & 0x7)) {
                if (0 != (x & 0x1))
                    return 0;
                if (0 != (x & 0x2)) {
                    *y = x >> 1; return 1;
                }
                *y = x >> 2; return 2;
            }

            k = 0;
            if (0 == (x & 0xFFFF)) {
                k = 16;
                x >>= 16;
            }
            if (0 == (x & 0xFF)) {
                k += 8;
                x >>= 8;
            }
            if (0 == (x & 0xF)) {
                k += 4;
                x >>= 4;
            }
            if (0 == (x & 0x3)) {
                k += 2;
                x >>= 2;
            }
            if (0 == (x & 0x1)) {
                ++k;
                if (0 == (x >>= 1))
                    return 32;
            }
            *y = x;
            return k;
        }
        /// <summary>
        /// Orders two Bigints, assuming wds counts no zero high words. Unequal sizes return
        /// a-&gt;wds minus b-&gt;wds; otherwise words are compared from the most significant down,
        /// giving -1, 0 or 1.
        /// </summary>
        unsafe internal static int CompareBigints(Bigint* a, Bigint* b)
        {
            unsigned* xa, xa0, xb;
            int i, j;
            i = b->wds;
            j = a->wds - i;
            if (j != 0)
                return j;

            xa0 = a->x;
            xa = xa0 + i - 1;
            xb = b->x + i - 1;
            // Equal words move the scan down one word; reaching word 0 while all are equal means
            // the values are equal.
            while (*xa == *xb) {
                if (xa <= xa0)
                    return 0;
                --xa;
                --xb;
            }

            j = -1;
            if (*xa >= *xb)
                j = -j;
            return j;
        }
        /// <summary>
        /// Shift that puts the top word's highest set bit four places below bit 31, reduced by p2
        /// when p2 is positive and kept in 0..31. A top word of 1 gives 31-4=27, or 22 with p2=5. A
        /// top word of 0x1F000000 gives 3-4=-1, masked to 31.
        /// </summary>
        unsafe internal static int NormaliseShift(Bigint* b, int p2)
        {
            int result;
            result = HighZeroBits(b->x[b->wds - 1]) - 4;
            if (p2 > 0)
                result -= p2;
            return result & 31;
        }


    }
}
