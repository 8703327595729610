R = -r:System.Windows.Forms -r:System.Drawing

Setup.exe: src/*.cs
	mcs -t:winexe $R -out:$@ src/*.cs

test:
	mcs $R -main:Tests -out:Tests.exe src/*.cs tests/*.cs
	xvfb-run -a mono Tests.exe
