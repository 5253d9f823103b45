/*
 * Stand-in for the vendor's qdl-dll.dll, built as libqdl-dll.so beside the program, where Mono
 * looks for it. getPortNumber finds the port number of a named USB device; there is no such
 * device here, so it returns -1 and Modem.Open probes every port with AT.
 */
int getPortNumber(const char *name)
{
    (void)name;
    return -1;
}
