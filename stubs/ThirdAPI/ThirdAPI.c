/* Stands in for ThirdAPI.dll, the jiaofeitong (缴费通) client library that WinAPI.cs declares. Built by gcc into
   libThirdAPI.so (found by Mono's DllImport for "ThirdAPI.dll"). It keeps the connection, the login, the balance and the
   orders in memory: PhonePay 0 taken, -1 not connected, 44 not logged in, 11 order number taken, 8 same number within
   2 minutes, 6 not a mobile number, 3 balance short; GetRecordByThirdTrjn 2 done, 0 failed (170 numbers fail at the
   carrier), 3 unknown order, -1 not connected. */
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct { char trjn[64], phone[32]; int money, id, state; time_t at; } order;
static order orders[4096];
static int count, inited, logged, balance = 100000;
static char server[64];

int InitNet(const char *ip, int port) {
    if (!ip || !*ip || port <= 0) return -1;
    strncpy(server, ip, sizeof server - 1);
    inited = 1;
    return 0;
}

int Login(const char *name, const char *pw) {
    if (!inited) return 8270664;
    logged = name && *name && pw && *pw;
    return logged ? 0 : 10;
}

static order *find(const char *trjn) {
    for (int i = 0; i < count; i++) if (trjn && !strcmp(orders[i].trjn, trjn)) return &orders[i];
    return NULL;
}

int PhonePay(const char *phone, int money, int city, const char *trjn, int *mainId) {
    if (!inited) return -1;
    if (!logged) return 44;
    if (!trjn || !*trjn || find(trjn)) return 11;
    if (!phone || strlen(phone) != 11 || phone[0] != '1' || strspn(phone, "0123456789") != 11) return 6;
    for (int i = 0; i < count; i++) if (!strcmp(orders[i].phone, phone) && time(NULL) - orders[i].at < 120) return 8;
    if (money <= 0 || money > balance || count == 4096) return 3;
    order *o = &orders[count];
    strncpy(o->trjn, trjn, sizeof o->trjn - 1);
    strncpy(o->phone, phone, sizeof o->phone - 1);
    o->money = money; o->id = ++count; o->at = time(NULL);
    o->state = strncmp(phone, "170", 3) ? 2 : 0;
    balance -= money;
    if (o->state == 0) balance += money;
    if (mainId) *mainId = o->id;
    return 0;
}

int GetRecordByThirdTrjn(const char *trjn) {
    if (!inited || !logged) return -1;
    order *o = find(trjn);
    return o ? o->state : 3;
}

int GetRecordByTrjnMainID(int id) {
    if (!inited || !logged) return -1;
    return id > 0 && id <= count ? orders[id - 1].state : 3;
}

int GetRecord(const char *begin, const char *end, const char *phone) {
    if (!inited || !logged) return -1;
    int n = 0;
    for (int i = 0; i < count; i++) if (phone && !strcmp(orders[i].phone, phone)) n++;
    return n;
}

int GetAccunt(int *ye) {
    if (!inited || !logged) return -1;
    *ye = balance;
    return 0;
}

int GetCusInf(const char *tel, const char *name, int *ye) {
    if (!inited || !logged) return -1;
    *ye = 0;
    for (int i = 0; i < count; i++) if (tel && !strcmp(orders[i].phone, tel) && orders[i].state == 2) *ye += orders[i].money;
    return 0;
}

int CloseNet(void) {
    inited = logged = 0;
    return 0;
}
